/*
 * Runs the schedule wizard's per-step checks and its Back navigation, and prepares a local cache
 * table on the background worker before EnumerateRecipients runs. fldsValidation checks the active
 * tab and may pick the next tab itself. On some steps it calls LoadListView, which sets Reports,
 * and then starts backgroundWorker1. The worker's DoWork calls LoadExistingData, which finds the
 * settings folder through getLogFOlder, builds Connection and calls a Check method that names a
 * cache table for TableCreate. TableCreate makes sure the table exists for OLE DB, SQL Server or
 * SQLite, reads the newest session index and collection time into shared fields, and shows that
 * time on the form's thread. btnBack_Click undoes the forward jumps by setting SelectedIndex ahead
 * of time and then stepping down by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Threading.Tasks;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Data.SQLite;
using SPOnlineReporter;
using Path = System.IO.Path;

namespace IxneVio
{
    public partial class ManagerScheduler : Form
    {
        #region InitializeComponents


        /// <summary>
        /// Validates the current wizard tab and, for tabs 0 to 2, also moves the wizard forward,
        /// loads data and starts the background recipient scan. It returns false when the user must
        /// correct input. Any exception is logged, and false is returned.
        /// </summary>
        private async Task<bool> fldsValidation()
        {
            // valid is a class field, not a local. It is reset here so that a failure from an
            // earlier call does not carry over. Each case overwrites it only on the paths it
            // checks, so tab 3 and any index above 4 return true unchanged.
            valid = true;
            try
            {
                // The period label is set before anything else. When nothing is selected the
                // default label is used, and case 0 rejects the missing selection.
                if (treeScheduleReports.SelectedNode != null && treeScheduleReports.SelectedNode.Name == "DS16")
                {
                    this.label1.Text = "Users added in the past:";
                }
                else if (treeScheduleReports.SelectedNode != null && treeScheduleReports.SelectedNode.Name == "DSRecentGroups")
                {
                    this.label1.Text = "Groups added in the past:";
                }
                else
                {
                    // Any other selection, including no selection at all, gets the mailbox
                    // wording.
                    this.label1.Text = "Mailboxes not accessed for the past:";
                }
                // The index is read once. The cases below change SelectedIndex, but the switch
                // keeps using the value captured here.
                int Selectedtab = tabScheduleWizard.SelectedIndex;

                switch (Selectedtab)
                {
                    case 0:
                        // Level 0 nodes are categories and only their children are reports, so a
                        // root node or no selection stops here with a warning.
                        if (treeScheduleReports.SelectedNode == null || treeScheduleReports.SelectedNode.Level == 0)
                        {
                            valid = false;
                            MessageBox.Show("Select a valid report to proceed", "Report Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                        }
                        else if (treeScheduleReports.SelectedNode.Level == 1)
                        {
                            string node = treeScheduleReports.SelectedNode.Name;
                            // The list is cleared first. A report with no customisable columns, or
                            // one of the four exempt nodes, therefore leaves it empty instead of
                            // keeping the previous report's columns.
                            SelectedCustomFieldTable1 = "";
                            // MUR1, MOD1, MODF1 and L9 skip column selection entirely. For the
                            // other reports the check applies only when lvwCustomize shows
                            // columns, and an empty list passes.
                            if (!(node == "MUR1" || node == "MOD1" || node == "MODF1" || node == "L9"))
                            {
                                if (lvwCustomize.Items.Count > 0)
                                {
                                    if (lvwCustomize.CheckedItems.Count == 0)
                                    {
                                        // Focus goes back to the report tree before the message.
                                        // With valid false, the second pass below is skipped and
                                        // the case stops at the check after it.
                                        treeScheduleReports.Select();
                                        MessageBox.Show("Select at least one field to proceed.", "Column Selection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        valid = false;
                                    }
                                    else
                                    {

                                        // Checked item texts are joined with commas in ListView
                                        // order. For example, checking Display Name and then Alias
                                        // gives "Display Name,Alias". A comma is added only once
                                        // the string is non-empty, so there is no leading
                                        // separator.
                                        foreach (ListViewItem item in lvwCustomize.CheckedItems)
                                        {
                                            if (!string.IsNullOrEmpty(SelectedCustomFieldTable1))
                                            {
                                                SelectedCustomFieldTable1 += ",";
                                            }
                                            SelectedCustomFieldTable1 += item.Text;

                                        }
                                    }
                                }


                                // This block repeats the check above and rebuilds the list from
                                // scratch, so each checked column appears only once.
                                if (valid == true && lvwCustomize.Items.Count > 0)
                                {
                                    if (lvwCustomize.CheckedItems.Count == 0)
                                    {
                                        treeScheduleReports.Select();
                                        MessageBox.Show("Select at least one field to proceed.", "Column Selection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        valid = false;

                                    }
                                    else
                                    {
                                        SelectedCustomFieldTable1 = "";

                                        foreach (ListViewItem item in lvwCustomize.CheckedItems)
                                        {
                                            if (!string.IsNullOrEmpty(SelectedCustomFieldTable1))
                                            {
                                                SelectedCustomFieldTable1 += ",";
                                            }
                                            SelectedCustomFieldTable1 += item.Text;

                                        }
                                    }
                                }

                            }
                            else
                            {
                                valid = true;
                            }
                        }
                        // Only a failed column check reaches this point with valid false, because
                        // a missing or root selection has already broken out of the case above.
                        if (valid == false)
                        {
                            break;
                        }
                        else if (treeScheduleReports.SelectedNode == null || treeScheduleReports.SelectedNode.Level == 0)
                        {
                            MessageBox.Show("Select a valid report to proceed", "Report Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            valid = false;
                            break;
                        }
                        else
                        {
                            // From here the selection has passed. The email options are loaded,
                            // and the subject is set to the report's display text, replacing
                            // whatever subject was there.
                            LoadEmailOptions();
                            txtSubject.Text = (treeScheduleReports.SelectedNode.Text).ToString();
                            string node = treeScheduleReports.SelectedNode.Name;
                            if (treeScheduleReports.SelectedNode.Level == 1)
                            {
                                // The first routing test goes by the node's visible text, while
                                // later tests go by Name or by parent index. Changing a node's
                                // text therefore changes which branch it takes.
                                if (treeScheduleReports.SelectedNode.Text == "Security Impact Report for Users")
                                {
                                    // Order matters here: LoadListView sets Reports before the
                                    // worker starts, and the recipient list is emptied before the
                                    // worker runs, so rows from an earlier run do not stay.
                                    LoadListView();
                                    ShowProgressEx();
                                    RecipientsListview.Items.Clear();
                                    backgroundWorker1.RunWorkerAsync();
                                    pgBar.Visible = true;
                                    loadingLabel.Visible = true;

                                    // Security Impact jumps straight to tab 1 once its scan has
                                    // started.
                                    tabScheduleWizard.SelectedIndex = 1;

                                    break;
                                }

                                else if (treeScheduleReports.SelectedNode.Text == "OneDrive User Permissions"
                                    || treeScheduleReports.SelectedNode.Text == "OneDrive Non-Owner Permissions"
                                    || treeScheduleReports.SelectedNode.Text == "Site Collection Administrator Access"
                                    || treeScheduleReports.SelectedNode.Text == "OneDrive Permissions")
                                {
                                    // The four permission reports leave with valid true and no tab
                                    // change. Their site URL and credentials are checked in case
                                    // 1, which then starts the scan.
                                    break;
                                }
                                else
                                {
                                    // Reports under the first three categories start no background
                                    // scan. They go to tab 3, except DS16 and DSRecentGroups,
                                    // which go to tab 2.
                                    if (treeScheduleReports.SelectedNode.Parent.Index == 0 || treeScheduleReports.SelectedNode.Parent.Index == 1 || treeScheduleReports.SelectedNode.Parent.Index == 2)
                                    {
                                        tabScheduleWizard.SelectedIndex = 3;
                                        if (node == "DS16" || node == "DSRecentGroups")
                                        {
                                            tabScheduleWizard.SelectedIndex = 2;
                                        }

                                        break;
                                    }
                                    else
                                    {
                                        // Reports under any other category start the scan here but
                                        // leave the tab index unchanged.
                                        LoadListView();
                                        ShowProgressEx();
                                        RecipientsListview.Items.Clear();
                                        backgroundWorker1.RunWorkerAsync();
                                        pgBar.Visible = true;
                                        loadingLabel.Visible = true;
                                        break;
                                    }

                                }
                            }
                            else
                            {
                                // A node deeper than level 1 has already had its subject set
                                // above, but it is still rejected, with no message.
                                valid = false;
                                break;
                            }

                        }
                    case 1:
                        // Only the four permission reports need connection details on this step.
                        // Every other report goes straight to the scan below.
                        if (treeScheduleReports.SelectedNode.Text == "OneDrive User Permissions"
                            || treeScheduleReports.SelectedNode.Text == "OneDrive Non-Owner Permissions"
                            || treeScheduleReports.SelectedNode.Text == "Site Collection Administrator Access"
                            || treeScheduleReports.SelectedNode.Text == "OneDrive Permissions")
                        {
                            valid = true;

                            // The checks run in order and stop at the first failure, so one click
                            // shows one message. A user name is required unless the authentication
                            // type is index 4.
                            if (txtUrl.Text.Trim() == "")
                            {
                                MessageBox.Show("Enter a valid site URL", "Manage Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                valid = false;
                            }
                            else if (drpAuthTypes.SelectedIndex != 4 && drpUserName.Text.Trim() == "")
                            {
                                MessageBox.Show("Enter a valid user name", "Manage Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                valid = false;
                            }
                            else if (TenantComboBox.SelectedIndex <= 0)
                            {
                                // Index 0 is the placeholder that GetTenantDetailsFromXml inserts,
                                // and -1 means nothing is selected, so both are rejected.
                                MessageBox.Show("Select a valid tenant name", "Manage Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                valid = false;
                            }

                            else
                            {
                                // The auth index and the trimmed URL, user name and password go to
                                // GetClientContext, and the awaited result is stored in the
                                // context field. Any exception from this call is caught by the
                                // outer catch, which logs it and returns false.
                                context = await MailSuite.Support.Common.GetClientContext(drpAuthTypes.SelectedIndex, txtUrl.Text.Trim(), drpUserName.Text.Trim(), txtPassword.Text.Trim(), 1);
                            }
                        }
                        if (valid == false)
                        {
                            break;
                        }
                        else
                        {
                            // Unlike case 0, this step starts the scan for every report that
                            // passes, not only for some routes.
                            LoadListView();
                            ShowProgressEx();
                            RecipientsListview.Items.Clear();
                            // RunWorkerAsync throws if the worker is still busy from an earlier
                            // Next. The catch below logs that, and the step fails.
                            backgroundWorker1.RunWorkerAsync();
                            pgBar.Visible = true;
                            loadingLabel.Visible = true;
                        }
                        // Tab 1 is selected whatever report is chosen. The include-files option is
                        // shown only for the OneDrive user and non-owner permission reports.
                        tabScheduleWizard.SelectedIndex = 1;

                        if (treeScheduleReports.SelectedNode.Text == "OneDrive User Permissions" || treeScheduleReports.SelectedNode.Text == "OneDrive Non-Owner Permissions")
                        {
                            ChkIncludeODFiles.Visible = true;
                        }
                        else
                        {
                            ChkIncludeODFiles.Visible = false;
                        }

                        break;
                    case 2:

                        // Only checked rows count. A highlighted row whose box is unchecked does
                        // not let the wizard move on to tab 3.
                        if (RecipientsListview.CheckedItems.Count == 0)
                        {
                            MessageBox.Show("Select atleast one user to proceed", "User Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            valid = false;
                            break;
                        }
                        else
                        {
                            tabScheduleWizard.SelectedIndex = 3;
                            valid = true;
                            break;
                        }

                    case 3: break;
                    case 4:
                        // The last step is handed to PublishValidate, and its result replaces
                        // valid.
                        valid = PublishValidate();
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from any step, including the awaited client-context call, is logged
                // with its message only, and the step reports failure.
                valid = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "fldsValidation", ex.Message);
            }
            return valid;
        }

        /// <summary>
        /// Returns the application data folder named in settings.xml, or a folder under the common
        /// documents path when that file is absent, and creates the folder if it is missing. The
        /// config folder is created even though it is only read here.
        /// </summary>
        static public string getLogFOlder()
        {
            string logFolder = string.Empty;
            try
            {
                // With CommonApplicationData at C:\ProgramData, this gives
                // C:\ProgramData\Pelvera\Pelvera Office 365 Management Suite\6x\Config.
                string gCommonAppData = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!System.IO.Directory.Exists(gCommonAppData))
                    System.IO.Directory.CreateDirectory(gCommonAppData);

                string fileName = string.Format("{0}\\settings.xml", gCommonAppData);
                if (!System.IO.File.Exists(fileName))
                {
                    // Without settings.xml, the folder is the suite's folder under the common
                    // documents folder. settings.xml itself is not created.
                    logFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");

                }
                else
                {
                    // XDocument.Load throws on malformed XML. The outer catch then logs the error
                    // and the empty string is returned.
                    XDocument doc = XDocument.Load(fileName);
                    // If there are several AppdataFolder elements, the last Location wins. An
                    // element without Location throws on .Value, which is logged, and the earlier
                    // value is kept.
                    foreach (XElement element in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            logFolder = element.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // If no AppdataFolder element was found, logFolder is still empty. CreateDirectory
                // rejects the empty path, and the outer catch logs that and returns the empty
                // string.
                if (!System.IO.Directory.Exists(logFolder))
                {
                    System.IO.Directory.CreateDirectory(logFolder);
                }
                return logFolder;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return logFolder;
        }



        /// <summary>
        /// Refills drpUserName with the saved profile names from ProfileManager, in the order
        /// GetProfiles returns them. The old items are removed first, so repeated calls do not add
        /// duplicates.
        /// </summary>
        private void LoadProfiles()
        {
            this.drpUserName.Items.Clear();
            var mg = new ProfileManager();
            List<string> profilesArray;
            profilesArray = new List<string>(mg.GetProfiles());
            foreach (var l in profilesArray)
            {
                drpUserName.Items.Add(l);
            }

        }



        #endregion

        /// <summary>
        /// Fills TenantComboBox from the tblExchServerSettings table in the given XML file, or from
        /// ServerSettings.XML under the application path when no path is given. Returns true only
        /// when the file exists and the table has at least one row.
        /// </summary>
        private bool GetTenantDetailsFromXml(string XMLFilePath)
        {
            bool returnStatus = false;
            try
            {
                DataSet tolObject = new DataSet();
                DataTable dVolTableSettings = new DataTable("tblExchServerSettings");
                DataColumn VolunmName = new DataColumn("TenantName");
                dVolTableSettings.Columns.Add(VolunmName);
                VolunmName = new DataColumn("UserName");
                dVolTableSettings.Columns.Add(VolunmName);
                VolunmName = new DataColumn("URL");
                dVolTableSettings.Columns.Add(VolunmName);
                // The combo is cleared before the file check. A missing file therefore leaves it
                // empty, and fldsValidation then sees SelectedIndex -1.
                TenantComboBox.Items.Clear();
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(XMLFilePath))
                {
                    // The DataSet takes its tables from the file, so the table built above is
                    // replaced by whatever the file holds, or by null if the file has no such
                    // table.
                    tolObject.ReadXml(XMLFilePath);
                    dVolTableSettings = tolObject.Tables["tblExchServerSettings"];
                    // The placeholder is added as soon as the file exists, even if the table is
                    // missing or empty. It always sits at index 0, so tenant rows start at index
                    // 1.
                    const string tenantName = "<---" +"Select a tenant name" +"--->";
                    TenantComboBox.Items.Add(tenantName);
                    if (dVolTableSettings != null && dVolTableSettings.Rows.Count > 0)
                    {
                        foreach (DataRow eRow in dVolTableSettings.Rows)
                        {
                            // Each row adds its TenantName in file order. A repeated name appears
                            // twice, and the UserName and URL fields of the row are not shown.
                            TenantComboBox.Items.Add(string.Format("{0}", eRow["TenantName"].ToString()));
                        }
                        // Selecting index 0 shows the placeholder, which fldsValidation treats as
                        // no tenant chosen.
                        if (TenantComboBox.Items.Count > 0)
                            TenantComboBox.SelectedIndex = 0;

                        returnStatus = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // If ReadXml throws, this happens before the placeholder is added, so the combo
                // stays empty and false is returned after logging.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("SPLogin", "GetTenantDetailsFromXml", ex.Message);
                returnStatus = false;
            }
            return returnStatus;
        }
        /// <summary>
        /// Handle back button click event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btnBack_Click(object sender, EventArgs e)
        {
            try
            {
                // Both check boxes are hidden first. Only the tab-2 and permission-report paths
                // below show them again.
                chkSelectAll.Visible = false;
                this.ChkIncludeODFiles.Visible = false;
                // Each branch sets SelectedIndex one above the tab it should land on, because the
                // decrement after the branches always subtracts one. From tab 5, Security Impact
                // is set to 5 and ends on 4.
                if (tabScheduleWizard.SelectedIndex == 5)
                {
                    if (treeScheduleReports.SelectedNode.Text == "Security Impact Report for Users")
                    {
                        tabScheduleWizard.SelectedIndex = 5; 
                    }
                    // Permission report
                    else if (treeScheduleReports.SelectedNode.Text == "OneDrive User Permissions" || treeScheduleReports.SelectedNode.Text == "OneDrive Non-Owner Permissions" || treeScheduleReports.SelectedNode.Text == "Site Collection Administrator Access" || treeScheduleReports.SelectedNode.Text == "OneDrive Permissions")
                    {
                        // Permission reports stay at 5 and end on 4, and the schedule type is
                        // reset to its first entry on the way.
                        drpScheduleType.SelectedIndex = 0;

                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Index == 0 || treeScheduleReports.SelectedNode.Text == "Inactive Mailboxes" || treeScheduleReports.SelectedNode.Parent.Index == 1)
                    {
                        // This branch also takes Inactive Mailboxes under any parent. Under parent
                        // index 3 it ends on tab 1, and everywhere else on tab 4.
                        if (treeScheduleReports.SelectedNode.Parent.Index == 3)
                        {
                            tabScheduleWizard.SelectedIndex = 2;
                        }
                        else if (treeScheduleReports.SelectedNode.Text == "Inactive Mailboxes")
                        {
                            tabScheduleWizard.SelectedIndex = 5;
                        }
                        else
                        {
                            tabScheduleWizard.SelectedIndex = 5;
                        }
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Index == 2)
                    {
                        // Parent index 2 also ends on tab 4. Parent index 3 goes to 1 and ends on
                        // tab 0, and any other parent ends on tab 1.
                        tabScheduleWizard.SelectedIndex = 5;
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Index == 3)
                    {
                        tabScheduleWizard.SelectedIndex = 1;
                    }
                    else
                    {
                        tabScheduleWizard.SelectedIndex = 2;
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 4 | tabScheduleWizard.SelectedIndex == 2)
                {
                    // From tab 2 or 4, Security Impact goes from 2 to 0, or from 4 to 2, which is
                    // its recipient step. The single | evaluates both comparisons, which changes
                    // nothing here.
                    if (treeScheduleReports.SelectedNode.Text == "Security Impact Report for Users")
                    {
                        if (tabScheduleWizard.SelectedIndex == 2)
                        {
                            tabScheduleWizard.SelectedIndex = 1;
                        }
                        else
                        {
                            tabScheduleWizard.SelectedIndex = 3;
                        }
                    }
                    else if (treeScheduleReports.SelectedNode.Text == "OneDrive User Permissions" || treeScheduleReports.SelectedNode.Text == "OneDrive Non-Owner Permissions" || treeScheduleReports.SelectedNode.Text == "Site Collection Administrator Access" || treeScheduleReports.SelectedNode.Text == "OneDrive Permissions")
                    {
                        // Permission reports move from 4 to 2 with the include-files option shown
                        // again. From 2 nothing is preset, so they end on 1.
                        if (tabScheduleWizard.SelectedIndex == 4)
                        {
                            tabScheduleWizard.SelectedIndex = 3;
                            this.ChkIncludeODFiles.Visible = true;
                        }
                    }
                    else
                    {
                        // Every other report returns to tab 0 from either tab 2 or tab 4.
                        tabScheduleWizard.SelectedIndex = 1;
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 3)
                {
                    // Tab 3 returns to tab 0. From tab 1 the decrement alone gives 0.
                    tabScheduleWizard.SelectedIndex = 1;
                }
                // When a branch has preset the index, SelectedIndex is assigned twice. The button
                // states below depend only on this final value.
                tabScheduleWizard.SelectedIndex--;
                BannerText(tabScheduleWizard.SelectedIndex);
                // The last tab enables Finish and Back and disables Next. Tab 0 enables only Next.
                // Any middle tab enables Back and Next and disables Finish.
                if (tabScheduleWizard.SelectedIndex == tabScheduleWizard.TabCount - 1)
                {
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                    btnBack.Enabled = true;
                }
                else if (tabScheduleWizard.SelectedIndex == 0)
                {
                    btnFinish.Enabled = false;
                    btnBack.Enabled = false;
                    btnNext.Enabled = true;
                }
                else
                {
                    btnFinish.Enabled = false;
                    if (tabScheduleWizard.SelectedIndex != 0)
                        btnBack.Enabled = true;
                    else
                        btnBack.Enabled = false;
                    btnNext.Enabled = true;
                }

                // On tab 0 the report tree gets focus so the user can reselect. On tab 2 the
                // select-all box, hidden at the top, is shown again.
                if (tabScheduleWizard.SelectedIndex == 0)
                {
                    treeScheduleReports.Select();
                }
                if (tabScheduleWizard.SelectedIndex == 2)
                    chkSelectAll.Visible = true;
            }
            catch (Exception ex)
            {
                // Errors are only logged and no message is shown, so the tab stays wherever the
                // last assignment left it.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", ex.Message);
            }
        }

        /// <summary>
        /// Checks the delivery options on the last tab and returns false if any check fails. Every
        /// check runs, so one call can show several message boxes, and the last failing check
        /// decides which delivery tab stays selected. The local valid hides the class field of the
        /// same name.
        /// </summary>
        private bool PublishValidate()
        {
            bool valid = true;
            try
            {
                // Error-provider marks from the previous call are removed before the checks set
                // new ones.
                errorProv.Clear();
                if (chkExport.Checked == true)
                {
                    if (txtExportPath.Text.Trim() == "")
                    {
                        tabDeliveryOptions.SelectedIndex = 0;
                        MessageBox.Show("Export path cannot be empty", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        valid =  false;
                    }
                    else if (!Directory.Exists(Path.GetDirectoryName(txtExportPath.Text.Trim())))
                    {
                        // Only the parent folder of the path must exist. For C:\Reports\out.xlsx
                        // the check is on C:\Reports. A root such as C:\ gives a null directory
                        // name, Directory.Exists returns false, and the path is rejected.
                        tabDeliveryOptions.SelectedIndex = 0;
                        MessageBox.Show("Export path does not exists or not valid", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        valid = false;
                    }
                }
                if (chkEmail.Checked == true)
                {
                    // With email turned on, one of the two recipient modes must be chosen.
                    if (rbtnSendEmailtoOwner.Checked == false && rbtnManualEmail.Checked == false)
                    {
                        tabDeliveryOptions.SelectedIndex = 1;
                        MessageBox.Show("Select atleast one E-mail option to proceed", "Email", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        valid = false;
                    }
                    if(rbtnManualEmail.Checked == true)
                    {
                        // For manual email only the first empty field among SMTP, From and To is
                        // flagged. The mark goes through the error provider on tab 2, not through
                        // a message box.
                        if (txtSmtp.Text.Trim() == "")
                        {
                            tabDeliveryOptions.SelectedIndex = 2;
                            errorProv.SetError(txtSmtp, "SMTP Address cannot be empty");
                            valid = false;
                        }
                        else if (txtFrom.Text.Trim() == "")
                        {
                            tabDeliveryOptions.SelectedIndex = 2;
                            errorProv.SetError(txtFrom, "From Recipient field cannot be empty");
                            valid = false;
                        }
                        else if (txtTo.Text.Trim() == "")
                        {
                            tabDeliveryOptions.SelectedIndex = 2;
                            errorProv.SetError(txtTo, "To recipient field cannot be empty");
                            valid = false;
                        }
                    }
                }
                // With both options off, the export and email checks were skipped, so this is the
                // only message the user sees.
                if (chkExport.Checked == false && chkEmail.Checked == false)
                {
                    MessageBox.Show("Select atlease one delivery option (Export, or E-mail) to proceed", "Delivery Option", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    valid = false;
                }
            }
            catch (Exception ex)
            {
                // After an exception, valid keeps whatever value it had reached, so the method can
                // still return true.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("managerscheduler", "publishvalidate", ex.Message);
            }
            return valid;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
               
        /// <summary>
        /// Runs on the worker thread that fldsValidation starts, so the cache table and Connection
        /// are ready before EnumerateRecipients runs. Nothing here may set controls directly, so
        /// TableCreate routes its label update through Invoke.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadExistingData();
            EnumerateRecipients();
        }

        /// <summary>
        /// With folder F from getLogFOlder, settings are read from F\Pelvera Office 365 Management
        /// Suite Settings\ServerSettings.XML for the tenant in Valuestore.TenantName. The ref
        /// arguments receive the parsed settings, and the returned connection is stored in
        /// Connection for TableCreate.
        /// </summary>
        private void LoadExistingData()
        {
            DatabaseSettings _dbsettings = new DatabaseSettings();
            string ApplicationDataFolder = getLogFOlder();

            string databaseSettingsFile = string.Format("{0}\\{1}\\{2}.XML", ApplicationDataFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty, userName = string.Empty, pwd = string.Empty;
            short AuthType = 0, UseEncryption = 0;

            Connection = _dbsettings.GetSqlServerSettingsFromXML(databaseSettingsFile, ref AuthType, ref serverName, ref userName, ref pwd, ref UseEncryption, Valuestore.TenantName);
            // Reports picks the cache table: 0 mailbox groups, 1 mail users, 2 groups, 3 contacts,
            // 4 public folders, 5 user mailboxes. Any other value creates no table. LoadListView
            // sets 5 for level-1 nodes, which selects Cache_User_Mailbox.
            if (Reports == 0)
            {
                CheckMailbox();
            }
            else if (Reports == 1)
            {
                CheckMailUsers();
            }
            else if (Reports == 2)
            {
                CheckGroups();
            }
            else if (Reports == 3)
            {
                CheckMailContacts();
            }
            else if (Reports == 4)
            {
                CheckPublicFolders();
            }
            else if (Reports == 5)
            {
                CheckUsersMailbox();
            }
        }

        /// <summary>
        /// For level-1 reports this sets Reports to 5, so the scan uses the user-mailbox cache, and
        /// four of those nodes first call SetEmailOwnerInputLocation. Any other level leaves
        /// Reports unchanged. A null selection throws on .Level, and the catch logs that.
        /// </summary>
        private void LoadListView()
        {
            try
            {
                if (treeScheduleReports.SelectedNode.Level == 1)
                {
                    if (treeScheduleReports.SelectedNode.Name == "MOD1" || treeScheduleReports.SelectedNode.Name == "MODF1" || treeScheduleReports.SelectedNode.Name == "MSAP1" || treeScheduleReports.SelectedNode.Name == "MODAP1")
                    {
                        SetEmailOwnerInputLocation();
                    }

                    Reports = 5;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("loadlistview", "btnBack_Click", ex.Message);
            }
        }

        #region TableCreate

        /// <summary>
        /// Each Check method stores its table name in the shared tableName field and passes the
        /// same name to TableCreate.
        /// </summary>
        private void CheckMailUsers()
        {
            tableName = "Cache_MailUsers";
            TableCreate(tableName);
        }
        private void CheckMailContacts()
        {
            tableName = "Cache_MailContacts";
            TableCreate(tableName);
        }
        private void CheckPublicFolders()
        {
            tableName = "Cache_PublicFolders";
            TableCreate(tableName);
        }
        private void CheckGroups()
        {
            tableName = "Cache_Groups";
            TableCreate(tableName);
        }
        private void CheckMailbox()
        {
            tableName = "Cache_Mailbox_Groups";
            TableCreate(tableName);
        }
        private void CheckUsersinGroups()
        {
            tableName = "Cache_GroupUsers";
            TableCreate(tableName);
        }

        private void CheckUsersMailbox()
        {
            tableName = "Cache_User_Mailbox";
            TableCreate(tableName);
        }

        /// <summary>
        /// Makes sure the named cache table exists for the connection's provider, reads the newest
        /// Session Index and Current Date into sessionIndex and dateCollectionTime, and shows that
        /// date in lblDataCollectionTime. The provider is chosen from the lower-cased text of
        /// Connection.ToString(). Anything that is neither OLE DB nor SQL Server is cast to
        /// SQLiteConnection, and an InvalidCastException from that cast is logged.
        /// </summary>
        private void TableCreate(string tableName)
        {
            try
            {
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    var OleDbConnection = (OleDbConnection)Connection;
                    try
                    {
                        // Open is tried without checking the connection state. If the connection
                        // is already open, Open throws, and the empty catch lets the method carry
                        // on with it.
                        OleDbConnection.Open();
                    }
                    catch { }
                    // The fourth restriction is TABLE_TYPE, which limits the schema to user
                    // tables. In each returned row, column 2 is TABLE_NAME.
                    string[] restrictions = { null, null, null, "TABLE" };
                    DataTable schema = OleDbConnection.GetSchema("Tables", restrictions);
                    var schemaList = new List<string>();
                    foreach (DataRow rSchema in schema.Rows)
                    {
                        try
                        {
                            schemaList.Add(rSchema.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "listinventorytablecreate", ex.Message);
                        }
                    }
                    // The name list decides whether CREATE runs. List.Contains compares the names
                    // case-sensitively.
                    if (!schemaList.Contains(tableName))
                    {
                        // Cache_GroupUsers has Created Date and Modified Date columns that the
                        // other cache tables lack. All of them share Session Index, Current Date
                        // and Context Login.
                        if (tableName == "Cache_GroupUsers")
                        {
                            using (OleDbCommand command = new OleDbCommand(String.Format(
                                "CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)"
                                , tableName), OleDbConnection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            using (OleDbCommand command = new OleDbCommand(String.Format(
                                "CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)"
                                , tableName), OleDbConnection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (OleDbCommand command = new OleDbCommand(String.Format(
                             "CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)"
                                   , tableName), OleDbConnection))
                            {
                                command.ExecuteNonQuery();
                            }


                        }

                    }

                    // On an empty table MAX returns DBNull, so the int cast throws. sessionIndex
                    // then keeps its previous value after the error is logged, and the date read
                    // below behaves the same way.
                    using (OleDbCommand command = new OleDbCommand(String.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), OleDbConnection))
                    {
                        try
                        {
                            sessionIndex = (int)command.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "listinventorytablecreate", ex.Message);
                        }
                    }
                    using (OleDbCommand command = new OleDbCommand(String.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), OleDbConnection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)command.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "listinventorytablecreate", ex.Message);
                        }
                    }
                }
                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    var SQLConnection = (SqlConnection)Connection;
                    try
                    {
                        SQLConnection.Open();
                    }
                    catch { }
                    string commandText = string.Empty;
                    if (tableName == "Cache_GroupUsers")
                    {

                        // One batch checks sysobjects by name and creates the table only when it
                        // is absent, with the name filling both placeholders. Unlike the reads
                        // below, a failure here reaches the outer catch.
                        commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') " +
                        "CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), " +
                        "[ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    else if (tableName == "Cache_User_Mailbox")
                    {
                        commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') " +
                       "CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), " +
                       "[ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    else
                    {
                        commandText = string.Format("If not exists (select name from sysobjects where name = '{0}') " +
                      "CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), " +
                      "[ObjectType] nvarchar(max),[Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    using (SqlCommand command = new SqlCommand(commandText, SQLConnection))
                    {
                        command.ExecuteNonQuery();
                    }

                    // The reads name the dbo schema explicitly. On an empty table the cast of
                    // DBNull throws, and the empty catch leaves the field unchanged without
                    // logging.
                    using (SqlCommand command = new SqlCommand(String.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), SQLConnection))
                    {
                        try
                        {
                            sessionIndex = (int)command.ExecuteScalar();
                        }
                        catch { }
                    }
                    using (SqlCommand command = new SqlCommand(String.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), SQLConnection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)command.ExecuteScalar();
                        }
                        catch { }
                    }
                }
                else
                {
                    var SQLiteConnection = (SQLiteConnection)Connection;
                    try
                    {
                        SQLiteConnection.Open();
                    }
                    catch { }
                    string commandText = string.Empty;
                    if (tableName == "Cache_GroupUsers")
                    {
                        // SQLite's CREATE TABLE IF NOT EXISTS needs no separate existence check.
                        // Only placeholder {1} appears in the text.
                        commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, " +
                        "[ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    else if (tableName == "Cache_User_Mailbox")
                    {
                        commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, " +
                       "[ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    else
                    {
                        commandText = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, " +
                     "[ObjectType] nvarchar,[Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    using (SQLiteCommand command = new SQLiteCommand(commandText, SQLiteConnection))
                    {
                        command.ExecuteNonQuery();
                    }

                    using (SQLiteCommand command = new SQLiteCommand(String.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), SQLiteConnection))
                    {
                        try
                        {
                            // Results are converted through ToString, so DBNull becomes an empty
                            // string. Int32.Parse and Convert.ToDateTime then throw, and the
                            // fields keep their old values. Stored date text is parsed with the
                            // current culture.
                            sessionIndex = Int32.Parse(command.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                    using (SQLiteCommand command = new SQLiteCommand(String.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), SQLiteConnection))
                    {
                        try
                        {
                            dateCollectionTime = Convert.ToDateTime(command.ExecuteScalar().ToString());
                        }
                        catch { }
                    }

                }
                // When called from DoWork this runs off the UI thread, so the label is set through
                // Invoke; on the UI thread it is set directly. If no date was read, the label
                // shows whatever value dateCollectionTime already held.
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(() =>
                    {
                        lblDataCollectionTime.Text = dateCollectionTime.ToString();


                    }));
                else
                    lblDataCollectionTime.Text = dateCollectionTime.ToString();

            }
            catch (Exception ex)
            {
                // Any failure that escapes the inner handlers, such as a create command or the
                // cast of Connection, is logged here, and the label is not updated.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "listinventorytablecreate", ex.Message);
            }

        }

        #endregion TableCreate

    }

}
