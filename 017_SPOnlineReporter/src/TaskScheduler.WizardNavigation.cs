/*
 * Restores a saved report task from XML files, moves the report-scheduling wizard between its
 * tabs, and checks the delivery options before saving. ReadSettings builds a set of per-task XML
 * paths, either under the Common Documents folder or under a location named in settings.xml. It
 * fills a TaskXmlDetails from the main task file and refills the shared collections selectedUsers,
 * selectedUserOptions, OneDriveUserColl and dicSiteSelection from the optional companion files.
 * The Tag and Name of the node selected in trwReports decide which tabs the wizard visits, so
 * NavigateForward and NavigateBackward route around tabs a report does not use. ButtonClick steps
 * back, then updates the heading through SetInfoHeading and sets the button states;
 * CheckSaveSettings reports each delivery problem it finds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
namespace SPOnlineReporter
{
    public partial class TaskScheduler : Form
    {
        /// <summary>
        /// Builds the paths of five XML files for the task named by editName, then reads them in a
        /// fixed order: task properties, selected users, user options, recipients, site list. Only
        /// the main task file has to exist. Each companion file is read only if it is present.
        /// Errors in the main file reach the caller, while bad entries in the companion files are
        /// logged and skipped.
        /// </summary>
        private TaskXmlDetails ReadSettings(string xmlType, string Filenames)
        {
            TaskXmlDetails taskdetails = new TaskXmlDetails();
            // Each path stays empty unless a branch below fills it. All five sit in one folder
            // named after editName and differ only in file name; for example, an editName of
            // Weekly gives Weekly.xml, SelectedUsers.xml, SelectedUserOptions.xml, Recipients.xml
            // and SiteList.xml inside a Weekly folder.
            string TaskFilename = string.Empty, strFilename = string.Empty, SelectedUserOptionsFilename = string.Empty, SelectedUsersFilename = string.Empty, strSite = string.Empty; ;
            // The xmlType passed in is replaced here by the Config folder under Common Application
            // Data, and Filenames is replaced just below, so the values the caller passes have no
            // effect.
            xmlType = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
            // Creating the folder does not create settings.xml, so on a machine without that file
            // the Common Documents branch below is taken.
            if (!Directory.Exists(xmlType))
            {
                Directory.CreateDirectory(xmlType);
            }
            // Whether settings.xml exists, not what it holds, decides which branch builds the
            // paths.
            Filenames = string.Format("{0}\\settings.xml", xmlType);
            if (!File.Exists(Filenames))
            {
                // Without settings.xml, the task files are looked up under the Common Documents
                // folder, inside the suite folder and its Task Settings\SPOnlineReporter
                // subfolder.
                TaskFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", this.editName, this.editName, ".xml");
                SelectedUsersFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", this.editName, "SelectedUsers", ".xml");
                SelectedUserOptionsFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", this.editName, "SelectedUserOptions", ".xml");
                strFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", this.editName, "Recipients", ".xml");
                strSite = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", this.editName, "SiteList", ".xml");
            }
            else
            {
                // Each AppdataFolder entry overwrites all five paths, so when settings.xml holds
                // several entries the last readable one wins. Location takes the place of both the
                // Common Documents folder and the suite folder name used in the other branch,
                // which is why these formats have one placeholder fewer.
                foreach (XElement item in XDocument.Load(Filenames).Descendants("AppdataFolder"))// reading the appdata folder path in xml file
                {
                    try
                    {
                        // An entry without a Location child throws here before any path is
                        // assigned. That entry is logged, and the paths from an earlier entry, or
                        // the empty defaults, remain.
                        TaskFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "SPOnlineReporter", this.editName, this.editName, ".xml");
                        SelectedUsersFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "SPOnlineReporter", this.editName, "SelectedUsers", ".xml");
                        SelectedUserOptionsFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "SPOnlineReporter", this.editName, "SelectedUserOptions", ".xml");
                        strFilename = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "SPOnlineReporter", this.editName, "Recipients", ".xml");
                        strSite = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", item.Element("Location").Value, "Task Settings", "SPOnlineReporter", this.editName, "SiteList", ".xml");
                    }
                    catch (Exception ex)
                    {
                        // The log path is set on the shared writer before each write, pointing it
                        // at the Log subfolder of logFolder.
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                    }
                }
            }
            // The main task file is loaded without a File.Exists check, so a missing file, an
            // empty path (when no AppdataFolder entry supplied one) or malformed XML throws out of
            // ReadSettings. Each TaskProperties element overwrites the same taskdetails object, so
            // the last one in the file decides the result.
            foreach (XElement taskelement in XDocument.Load(TaskFilename).Descendants("TaskProperties"))// Reading the configuration XML file
            {
                // Outside the two try blocks below, a missing child element makes .Value throw a
                // NullReferenceException. Text that int.Parse or bool.Parse cannot read throws a
                // FormatException. Neither is caught inside ReadSettings.
                taskdetails.DestinationUrl = taskelement.Element("DestinationUrl").Value;
                taskdetails.DestSpAuthenticationType = int.Parse(taskelement.Element("DestSpAuthenticationType").Value);
                taskdetails.DestWndUserName = taskelement.Element("DestWndUserName").Value;
                taskdetails.FedAuthUrl = taskelement.Element("FedAuthUrl").Value;
                taskdetails.WndCredType = taskelement.Element("WndCredType").Value;

                taskdetails.ReportName = taskelement.Element("ReportName").Value;
                taskdetails.ReportCategory = taskelement.Element("ReportCategory").Value;
                taskdetails.ReportScope = taskelement.Element("ReportScope").Value;
                taskdetails.ScopeList = taskelement.Element("ScopeList").Value;
                taskdetails.IncludeODFilesChecked = bool.Parse(taskelement.Element("IncludeODFilesChecked").Value);
                taskdetails.ExportChecked = bool.Parse(taskelement.Element("ExportChecked").Value);
                taskdetails.ExportPath = taskelement.Element("ExportPath").Value;

                taskdetails.PublishChecked = bool.Parse(taskelement.Element("PublishChecked").Value);
                taskdetails.PublishSameSite = bool.Parse(taskelement.Element("PublishSameSite").Value);
                taskdetails.PublishDifferentSite = bool.Parse(taskelement.Element("PublishDifferentSite").Value);
                taskdetails.PublishUrl = taskelement.Element("PublishUrl").Value;
                taskdetails.PublishSpAuthenticationType = int.Parse(taskelement.Element("PublishSpAuthenticationType").Value);
                taskdetails.PublishWndUserName = taskelement.Element("PublishWndUserName").Value;
                taskdetails.PublishFedAuthUrl = taskelement.Element("PublishFedAuthUrl").Value;
                taskdetails.PublishWndCredType = taskelement.Element("PublishWndCredType").Value;
                taskdetails.PublishLibraryName = taskelement.Element("PublishLibraryName").Value;
                taskdetails.PublishFileName = taskelement.Element("PublishFileName").Value;
                taskdetails.PublishFileFormat = taskelement.Element("PublishFileFormat").Value;
                taskdetails.OverwriteConditions = taskelement.Element("OverwriteConditions").Value;

                taskdetails.EmailChecked = bool.Parse(taskelement.Element("EmailChecked").Value);

                // These four owner e-mail values are optional. If one element is missing or
                // unreadable, the values before it keep what was parsed, the rest keep whatever
                // TaskXmlDetails starts with, and reading goes on with SmtpServer.
                try
                {
                    taskdetails.EmailtoOwnerChecked = bool.Parse(taskelement.Element("EmailtoOwnerChecked").Value);
                    taskdetails.EmailOwnerAttachmentFormat = taskelement.Element("EmailOwnerAttachmentFormat").Value;
                    taskdetails.EmailOwnerCompressChecked = bool.Parse(taskelement.Element("EmailOwnerCompressChecked").Value);
                    taskdetails.EmailtoManualChecked = bool.Parse(taskelement.Element("EmailtoManualChecked").Value);
                }
                catch
                { }
                taskdetails.SmtpServer = taskelement.Element("SmtpServer").Value;
                taskdetails.EmailFrom = taskelement.Element("EmailFrom").Value;
                taskdetails.EmailTo = taskelement.Element("EmailTo").Value;
                taskdetails.EmailSubject = taskelement.Element("EmailSubject").Value;
                taskdetails.EmailAttachmentFormat = taskelement.Element("EmailAttachmentFormat").Value;
                taskdetails.EmailCompressChecked = bool.Parse(taskelement.Element("EmailCompressChecked").Value);
                taskdetails.EmailBodyText = taskelement.Element("EmailBodyText").Value;

                // strCustomFields1 is optional in the same way; when the element is absent the
                // field keeps its initial value.
                try
                {
                    taskdetails.strCustomFields1 = taskelement.Element("strCustomFields1").Value;
                }
                catch
                { }

                taskdetails.Description = taskelement.Element("Description").Value;
                taskdetails.TenantName = taskelement.Element("TenantName").Value;
                taskdetails.ExportOverwrite = taskelement.Element("ExportOverwrite").Value;
            }
            // The selected users list is shared through the class and is cleared only when the
            // file exists. Without the file, whatever an earlier call or the wizard put there
            // stays in place.
            if (File.Exists(SelectedUsersFilename))
            {
                TaskScheduler.selectedUsers.Clear();
                foreach (XElement item in XDocument.Load(SelectedUsersFilename).Descendants("UserCollection"))// reading the list of users
                {
                    try
                    {
                        // An entry without a UserName child throws here; it is logged and the
                        // remaining entries are still read.
                        selectedUsers.Add(item.Element("UserName").Value.ToString());
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "TempTaskRunner()", ex.Message);
                    }
                }
            }
            // Follows the same pattern as the users file: the list is cleared only when the file
            // is present, then one Option value is added for each UserOptions element.
            if (File.Exists(SelectedUserOptionsFilename))
            {
                TaskScheduler.selectedUserOptions.Clear();
                foreach (XElement item in XDocument.Load(SelectedUserOptionsFilename).Descendants("UserOptions"))// reading the list of user options
                {
                    try
                    {
                        selectedUserOptions.Add(item.Element("Option").Value.ToString());
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "TempTaskRunner()", ex.Message);
                    }
                }
            }
            // strFilename holds the Recipients.xml path; each User element in it becomes an entry
            // in OneDriveUserColl keyed by its smtpAddress.
            if (File.Exists(strFilename))
            {
                TaskScheduler.OneDriveUserColl.Clear();
                foreach (System.Xml.Linq.XElement item in System.Xml.Linq.XDocument.Load(strFilename).Descendants("User"))// Loading TO recipients from xml
                {
                    try
                    {
                        RecipientDetails oclsRCDetails = new RecipientDetails();
                        oclsRCDetails.smtpAddress = item.Element("smtpAddress").Value;
                        oclsRCDetails.displayName = item.Element("displayName").Value;
                        // The value array holds the display name first and three empty strings
                        // after it. A user with smtpAddress S and displayName D is stored as key S
                        // with value {D, "", "", ""}.
                        OneDriveUserColl.Add(oclsRCDetails.smtpAddress, new string[] { oclsRCDetails.displayName, "", "", "" });
                    }
                    catch (Exception ex)
                    {
                        // Unlike the catches above, this one does not set ErrorLogPath, so the
                        // message goes wherever the shared writer's path last pointed. The failing
                        // user is skipped and the loop continues.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskScheduler", "Edittaskloadproperties_loadrecipients_mappedColumns", ex.Message);
                    }
                }
            }
            // The site list uses the same layout as the recipients file, User elements with
            // smtpAddress and displayName children, stored here as key and value.
            if (File.Exists(strSite))
            {
                // dicSiteSelection is replaced with a new dictionary rather than cleared, so any
                // other reference to the old instance keeps the old entries.
                dicSiteSelection = new Dictionary<string, string>();
                foreach (System.Xml.Linq.XElement item in System.Xml.Linq.XDocument.Load(strSite).Descendants("User"))// Loading site selection
                {
                    try
                    {
                        string memberEmail = item.Element("smtpAddress").Value;
                        string memberDisplayName = item.Element("displayName").Value;
                        // Dictionary.Add throws ArgumentException for a key already present. A
                        // repeated smtpAddress therefore keeps its first display name, and the
                        // duplicate is logged and skipped.
                        dicSiteSelection.Add(memberEmail, memberDisplayName);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskScheduler", "Edittaskloadproperties_loadrecipients_mappedColumns", ex.Message);
                    }
                }
            }
            // Only the ExternalSharing5 report copies its PublishUrl into strCheckSelection; for
            // every other report that field is left as it was.
            if (taskdetails.ReportName == "ExternalSharing5")
            {
                strCheckSelection = taskdetails.PublishUrl;
            }
            return taskdetails;
        }
        /// <summary>
        /// Sets the wizard's title and description labels for the tab at tabIndex, from 0 to 7; any
        /// other index leaves both labels unchanged. Tabs 3, 4 and 5 share the Search Criteria
        /// title but describe different inputs.
        /// </summary>
        private void SetInfoHeading(int tabIndex)
        {
            switch (tabIndex)
            {

                case 0:
                    lblStepTitle.Text = "Report Selection";
                    lblStepDescription.Text = "Select a report to schedule";
                    break;
                case 1:
                    lblStepTitle.Text = "Specify the SharePoint site details";
                    lblStepDescription.Text = "Specify the URL and credentials of a SharePoint site to view the reports";
                    break;
                case 2:
                    lblStepTitle.Text = "Scope Selection";
                    lblStepDescription.Text = "Select the report scope to schedule";
                    break;
                case 3:
                    lblStepTitle.Text = "Search Criteria";
                    lblStepDescription.Text = "Specify the list of users and date range for collecting report data";
                    break;
                case 4:
                    lblStepTitle.Text = "Search Criteria";
                    lblStepDescription.Text = "Specify the event, list of users and date range for collecting report data";
                    break;
                case 5:
                    lblStepTitle.Text = "Search Criteria";
                    lblStepDescription.Text = "Specify the event and date range for collecting report data";
                    break;
                case 6:
                    lblStepTitle.Text = "Delivery Options";
                    // Without a selected report node, the description falls through to the
                    // export-only text below.
                    if (trwReports.SelectedNode != null)
                    {
                        // These nine report names are the ones the navigation methods route
                        // between the site tab and Delivery Options without the scope tab. For
                        // them the text offers only Export and E-mail.
                        if (trwReports.SelectedNode.Name == "usereffectiveperm" || trwReports.SelectedNode.Name == "userbasicperm" || trwReports.SelectedNode.Name == "SPOD1" || trwReports.SelectedNode.Name == "MODF1" || trwReports.SelectedNode.Name == "SPSAP1" || trwReports.SelectedNode.Name == "SPODAP1" || trwReports.SelectedNode.Name == "SPOD2" || trwReports.SelectedNode.Name == "SPOD3" || trwReports.SelectedNode.Name == "SPOD4")
                        {
                            lblStepDescription.Text = "Select the report delivery option. You can Export or E-mail the report using the options given below.";
                            break;
                        }
                        else
                        {
                            lblStepDescription.Text = "Select the report delivery option. You can Export, Publish or E-mail the report using the options given below.";
                            break;
                        }
                    }
                    // Reached only when trwReports has no selected node, because both branches
                    // above end in break.
                    lblStepDescription.Text = "Specify the report delivery settings. You can Export a report using the settings given below.";
                    break;
                case 7:
                    lblStepTitle.Text = "Task Settings";
                    lblStepDescription.Text = "Enter a name for the task and specify scheduler settings";
                    break;

            }
        }

        /// <summary>
        /// This handler only ever steps backward. NavigateBackward changes the tab first, and the
        /// heading and buttons are then set for the tab that results.
        /// </summary>
        private void ButtonClick(object sender, EventArgs e)
        {
            NavigateBackward(tabCtrl.SelectedIndex);


            // The heading has to be refreshed after navigation because it is keyed on the new
            // SelectedIndex.
            SetInfoHeading(tabCtrl.SelectedIndex);
            // On the last page, btnNext is turned off and btnBack and btnFinish are turned on. On the first
            // page, btnBack and btnFinish are both turned off. On any middle page, btnFinish is turned off
            // and the other two are turned on.
            if (tabCtrl.SelectedIndex == tabCtrl.TabCount - 1)// last page
            {
                btnNext.Enabled = false;
                btnBack.Enabled = true;
                btnFinish.Enabled = true;
            }
            else if (tabCtrl.SelectedIndex == 0)
            {
                // On the first page btnNext is left as it was, so it keeps whatever state an
                // earlier step gave it.
                btnBack.Enabled = false;
                btnFinish.Enabled = false;
            }
            else
            {
                btnBack.Enabled = true;
                btnFinish.Enabled = false;
                btnNext.Enabled = true;
            }
            // Focus goes back to the report tree after every move.
            trwReports.Select();
        }

        /// <summary>
        /// Moves to the previous tab the current report actually used, mirroring the routes in
        /// NavigateForward. Tab 0 has no case, so going back from it changes nothing. A null
        /// selected node or a null Tag throws inside the try; the message is logged under logSource
        /// and the tab stays where it was.
        /// </summary>
        private void NavigateBackward(int tabIndex)
        {
            string strClassName = "NavigateBackward";
            try
            {
                switch (tabIndex)
                {
                    // From Task Settings the only way back is Delivery Options.
                    case 7: tabCtrl.SelectedIndex = 6;
                        break;
                    // From Delivery Options the target depends on the report. For example, a node
                    // named AuditSite6 tagged "audit site" goes from 6 to 5, a report tagged
                    // "externally shared report" goes back to the site tab 1, and an unlisted
                    // report goes back to the scope tab 2.
                    case 6:
                            if (trwReports.SelectedNode.Tag.ToString() == "audit folder" || trwReports.SelectedNode.Tag.ToString() == "audit site")
                            {
                                if (trwReports.SelectedNode.Name == "AuditFolder8")
                                {
                                    tabCtrl.SelectedIndex = 4;
                                }
                                else if (trwReports.SelectedNode.Name == "AuditFolder9" || trwReports.SelectedNode.Name == "AuditSite6")
                                {
                                    tabCtrl.SelectedIndex = 5;
                                }
                                else
                                {
                                    tabCtrl.SelectedIndex = 3;
                                }
                            }
                            else if (trwReports.SelectedNode.Name == "usereffectiveperm" || trwReports.SelectedNode.Name == "userbasicperm" || trwReports.SelectedNode.Name == "SPOD1" || trwReports.SelectedNode.Name == "MODF1" || trwReports.SelectedNode.Name == "SPSAP1" || trwReports.SelectedNode.Name == "SPODAP1" || trwReports.SelectedNode.Name == "SPOD2" || trwReports.SelectedNode.Name == "SPOD3" || trwReports.SelectedNode.Name == "SPOD4" || trwReports.SelectedNode.Tag.ToString() == "externally shared report")
                            {
                                tabCtrl.SelectedIndex = 1;
                            }
                            else
                            {
                                tabCtrl.SelectedIndex = 2;
                            }
                        break;
                    // Audit reports enter their Search Criteria tab straight from tab 0, so going
                    // back from any of them returns there and skips the site and scope tabs.
                    case 3:
                    case 4:
                    case 5: tabCtrl.SelectedIndex = 0;
                        break;
                    case 2: tabCtrl.SelectedIndex = 1;
                        break;
                    case 1: tabCtrl.SelectedIndex = 0;
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so a failed route simply leaves the tab
                // unchanged; ButtonClick still refreshes the heading and buttons for that tab.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, strClassName, e.Message);
            }
        }
        /// <summary>
        /// Moves to the next tab for the selected report and skips tabs the report does not use.
        /// Tab 7 has no case, so Next on the last page does nothing. A null selected node or Tag is
        /// logged and leaves the tab unchanged.
        /// </summary>
        private void NavigateForward(int tabIndex)
        {
            string strClassName = "NavigateForward";
            try
            {

                switch (tabIndex)
                {
                    case 0:
                        // Audit reports skip the site and scope tabs and go straight to Search
                        // Criteria tab 3, 4 or 5; every other report continues to the site tab 1.
                        if (trwReports.SelectedNode.Tag.ToString() == "audit folder" || trwReports.SelectedNode.Tag.ToString() == "audit site")
                        {
                            if (trwReports.SelectedNode.Name == "AuditFolder8")
                            {
                                tabCtrl.SelectedIndex = 4;
                            }
                            else if (trwReports.SelectedNode.Name == "AuditFolder9" || trwReports.SelectedNode.Name == "AuditSite6")
                            {
                                tabCtrl.SelectedIndex = 5;
                            }
                            else if (trwReports.SelectedNode.Name == "AuditsiteAdministration4")
                            {
                                // For AuditsiteAdministration4, the two user radio buttons on tab
                                // 3 are relabelled to choose between inactive and active users,
                                // and the user picker is hidden.
                                tabCtrl.SelectedIndex = 3;
                                rdbAllUsersOtherReports.Text = "Inactive";
                                rdbSpecifiedUsersOtherReports.Text = "Active Users";
                                selectUsersOtherReports.Visible = false;

                            }
                            else if (trwReports.SelectedNode.Name == "AuditsiteAdministration6")
                            {
                                // For AuditsiteAdministration6, tab 3 is shown with its user
                                // label, both radio buttons and the user picker hidden.
                                tabCtrl.SelectedIndex = 3;
                                lblUsers.Visible = false;
                                rdbAllUsersOtherReports.Visible = false;
                                rdbSpecifiedUsersOtherReports.Visible = false;
                                selectUsersOtherReports.Visible = false;
                            }
                            else
                            {
                                tabCtrl.SelectedIndex = 3;
                            }
                            // Called for every audit report after the tab is chosen. If it throws,
                            // the tab has already changed and only the message is logged.
                            AddAuditEvents(trwReports.SelectedNode.Name);
                        }
                        else
                        {
                            tabCtrl.SelectedIndex = 1;
                        }
                        break;
                    case 1:
                        // The nine listed reports, and any report whose name contains
                        // ExternalSharing, skip the scope tab. For example, ExternalSharing5 goes
                        // from 1 to 6, while a report not listed goes from 1 to 2.
                        if (trwReports.SelectedNode.Name == "usereffectiveperm" || trwReports.SelectedNode.Name == "userbasicperm" || trwReports.SelectedNode.Name == "SPOD1" || trwReports.SelectedNode.Name == "MODF1" || trwReports.SelectedNode.Name == "SPSAP1" || trwReports.SelectedNode.Name == "SPODAP1" || trwReports.SelectedNode.Name == "SPOD2" || trwReports.SelectedNode.Name == "SPOD3" || trwReports.SelectedNode.Name == "SPOD4" || trwReports.SelectedNode.Name.Contains("ExternalSharing"))
                        {
                            tabCtrl.SelectedIndex = 6;
                        }
                        else
                        {
                            tabCtrl.SelectedIndex = 2;
                        }
                        break;
                    // Scope Selection and the three Search Criteria tabs all lead to Delivery
                    // Options.
                    case 2:
                    case 3:
                    case 4:
                    case 5: tabCtrl.SelectedIndex = 6;
                        break;
                    case 6: tabCtrl.SelectedIndex = 7;
                        break;

                }
            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, strClassName, e.Message);
            }
        }
        /// <summary>
        /// Checks the delivery options before saving. Each check that fails shows its message and
        /// switches tabControl1 to the tab involved. Export and Publish stop at the first failure in their
        /// own chain, but every option is still checked, so several messages can appear in one
        /// call.
        /// </summary>
        private bool CheckSaveSettings()
        {
            // Starts true, and each failed check sets it to false; nothing sets it back to true.
            bool state = true;
            // Clearing first removes error icons left by an earlier call, so only the fields that
            // fail this time are marked.
            errorProvider1.Clear();
            if (chkExport.Checked)
            {
                if (txtReportPath.Text.Trim() == string.Empty)
                {
                    tabControl1.SelectedIndex = 0;
                    MessageBox.Show("Export path cannot be empty", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
                else if (!Directory.Exists(Path.GetDirectoryName(txtReportPath.Text.Trim())))
                {
                    tabControl1.SelectedIndex = 0;
                    MessageBox.Show("Export path does not exists or not valid", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
            }
            if (chkSharePointLibrary.Checked)
            {
                // The site URL and user name are needed only when rdbDifferentSite is checked. User name is
                // also needed only when drpPublishAuthType is at index 0.
                if (txtPublishUrl.Text.Trim() == string.Empty && rdbDifferentSite.Checked)
                {
                    tabControl1.SelectedIndex = 1;
                    MessageBox.Show("Site URL cannot be empty", "Publish", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
                else if (drpPublishAuthType.SelectedIndex == 0 && drpPublishUsername.Text.Trim() == string.Empty && rdbDifferentSite.Checked)
                {
                    tabControl1.SelectedIndex = 1;
                    MessageBox.Show("User name cannot be empty", "Publish", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
                else if (cboPublishLibrary.Text.Trim() == string.Empty)
                {
                    tabControl1.SelectedIndex = 1;
                    MessageBox.Show("List name cannot be empty", "Publish", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
                else if (txtPublishFileName.Text.Trim() == string.Empty)
                {
                    tabControl1.SelectedIndex = 1;
                    MessageBox.Show("Publish file name cannot be empty", "Publish", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
                else if (txtPublishFileName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1 && !txtPublishFileName.Text.Trim().Contains('.'))
                {
                    tabControl1.SelectedIndex = 1;
                    MessageBox.Show("Publish file name contains some invalid characters. Remove them and then click 'OK' ", "Publish", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
            }
            if (chkEmail.Checked)
            {
                // This check does not end the e-mail checks. If rdbOtherEmailOptioins is checked, its fields are
                // still validated after this message.
                if (!rdbOwnerEmailOptioins.Checked && !rdbOtherEmailOptioins.Checked)
                {
                    tabControl1.SelectedIndex = 1;
                    MessageBox.Show("Select atleast one E-mail option to proceed", "Email", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    state = false;
                }
                // The fields on tab 2 are marked with errorProvider1 beside the field instead of a
                // message box. Only the first empty one of server, From and To is marked.
                if (rdbOtherEmailOptioins.Checked)
                {
                    if (txtSmtpServer.Text.Trim() == string.Empty)
                    {
                        tabControl1.SelectedIndex = 2;
                        errorProvider1.SetError(txtSmtpServer, "SMTP Address cannot be empty");
                        state = false;
                    }
                    else if (txtFrom.Text.Trim() == string.Empty)
                    {
                        tabControl1.SelectedIndex = 2;
                        errorProvider1.SetError(txtFrom, "From Recipient field cannot be empty");
                        state = false;
                    }
                    else if (txtTo.Text.Trim() == string.Empty)
                    {
                        tabControl1.SelectedIndex = 2;
                        errorProvider1.SetError(txtTo, "To recipient field cannot be empty");
                        state = false;
                    }
                }
            }

            // When none of the three options is checked, none of the checks above run, so this is
            // the only message shown; it does not switch tabs.
            if (!chkSharePointLibrary.Checked && !chkExport.Checked && !chkEmail.Checked)
            {
                MessageBox.Show("Select atleast one delivery option (Export, Publish, or E-mail) to proceed", "Delivery Option", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                state = false;
            }
            // False whenever any message box or error icon was raised during this call.
            return state;

        }
    }
}
