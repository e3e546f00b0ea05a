/*
 * Saves a de-provision task as a set of XML files and builds an HTML summary of the chosen options
 * for a WebBrowser control. SaveTaskAsXml resolves the task folder from settings.xml, or from a
 * default under the public documents folder, and names the task from the current time. It writes
 * one row of option values to TaskName.xml inside a TaskName subfolder, then writes side files for
 * the copy, forward and replace details into the same folder. SaveReplaceDetails and
 * ScheduleSettingsXml resolve the folder again on their own and depend on TaskName being set and
 * its folder created by SaveTaskAsXml first. The summary runs OnBeginLoad, OnLoad and OnEndLoad in
 * that order, all appending to the shared _documentTextBuilder through small HTML helpers, and
 * OnEndLoad hands the finished text to the browser and drops the builder.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Web.Security;
using System.Data;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;
using System.IO.IsolatedStorage;
using System.Globalization;
using LicenseManager;
using Pelvera.Office.Application.Logging;
using ExchangeMailExtractor;
using MailSuite.Support;
using System.Windows.Interop;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Online.SharePoint.TenantManagement;
using MailboxPermission;
namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// De-provision users
    /// </summary>
    public partial class ManageDeprovisionUsers : UserControl
    {
        #region SaveTaskAsXml
        /// <summary>
        /// Returns true when the main task file was written. It returns false after a message box
        /// when the name is empty, or when the name is taken outside edit mode. It also returns
        /// false when any step not wrapped in its own try throws, and that message is logged under
        /// ModuleName. The side files for the copy options fail quietly and do not change the
        /// result.
        /// </summary>
        private Boolean SaveTaskAsXml()
        {
            Boolean blnSaveDone = true;
            try
            {
                // The name comes from local time formatted with the invariant culture as
                // year-month-day-hour.minute.second. Two saves within the same second get the same
                // name, and the taskExists check rejects the second unless isEditMode is set. This
                // also sets the TaskName field, which SaveReplaceDetails and ScheduleSettingsXml
                // read later.
                TaskName = string.Format("De-provision_Task_{0}", DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.InvariantCulture));
                string filepath = string.Empty;

                // The config folder under CommonApplicationData is created if absent, so
                // settings.xml is always looked up in an existing folder; no task data is stored
                // there.
                var roamingdirpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(roamingdirpath))
                {
                    Directory.CreateDirectory(roamingdirpath);
                }
                string roamingSettingsXMLFile = string.Format("{0}\\settings.xml", roamingdirpath);
                // Without settings.xml, tasks go to a fixed folder under the public documents
                // folder. With it, each AppdataFolder element's Location is used in turn, so when
                // several exist the last readable one wins.
                if (!File.Exists(roamingSettingsXMLFile))
                {
                    filepath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "De-provision Users");
                }
                else
                {
                    XDocument hashdoc = XDocument.Load(roamingSettingsXMLFile);
                    foreach (XElement DocumentPath in hashdoc.Descendants("AppdataFolder"))
                    {
                        // An AppdataFolder with no Location child makes Element return null and
                        // .Value throw. The catch logs this and keeps whatever path an earlier
                        // element produced.
                        try
                        {
                            filepath = string.Format("{0}\\{1}\\{2}", DocumentPath.Element("Location").Value, "Task Settings", "De-provision Users");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // If settings.xml exists but yields no usable Location, filepath stays empty and
                // CreateDirectory throws. The outer catch logs that and turns it into a false
                // result.
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                if (TaskName == string.Empty)
                {
                    blnSaveDone = false;
                    MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return blnSaveDone;
                }
                else if (taskExists(string.Format("{0}\\{1}", filepath, TaskName)) && !isEditMode)
                {
                    blnSaveDone = false;
                    MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return blnSaveDone;
                }
                // The columns are added without a type, so each defaults to string and the
                // nullable checkbox values are stored as their text, such as True or False.
                DataTable taskTable = new DataTable("TaskProperties");

                taskTable.Columns.Add("FeatureName");
                taskTable.Columns.Add("OnlineUserName");
                taskTable.Columns.Add("SelectedDeprovisionUsers");
                taskTable.Columns.Add("SelectedDeprovisionEmailAddress");
                taskTable.Columns.Add("ResetUserPasswordChecked");

                taskTable.Columns.Add("SendEmailResetPassword");
                taskTable.Columns.Add("SendEmailAddressCollection");
                taskTable.Columns.Add("ForceUserPasswordChange");

                taskTable.Columns.Add("WipeMobileDeviceChecked");
                taskTable.Columns.Add("RemoveLicenseChecked");

                taskTable.Columns.Add("ReplaceAccountChecked");

                taskTable.Columns.Add("GrantFullAccessToUserForAdminChecked");
                taskTable.Columns.Add("GrantFullAccesstoRunAsAccount");

                taskTable.Columns.Add("ArchiveUserMailboxChecked");
                taskTable.Columns.Add("ArchiveUserRunAsAccountName");
                taskTable.Columns.Add("ArchiveUserExportLocation");
                taskTable.Columns.Add("ArchiveUserOverwriteCondition");

                taskTable.Columns.Add("GrantAccessToUserOneDriveChecked");
                taskTable.Columns.Add("GrantOneDriveAccess");

                taskTable.Columns.Add("ArchiveUserOneDriveChecked");
                taskTable.Columns.Add("ArchiveOneDriveURL");
                taskTable.Columns.Add("ArchiveOneDriveLocation");

                // These three columns get their own try so a failure here leaves the rest of the
                // schema in place; the matching assignments further down are guarded the same way.
                try
                {
                    taskTable.Columns.Add("CopyRolePermissionsChecked");
                    taskTable.Columns.Add("CopyAdminRolePermissionsChecked");
                    taskTable.Columns.Add("CopyGroupMembershipChecked");
                }
                catch
                {

                }
                taskTable.Columns.Add("ForwardEmailAddressChecked");
                taskTable.Columns.Add("StopForwardAddressChecked");

                taskTable.Columns.Add("ConvertUsertoSharedMailboxChecked");

                taskTable.Columns.Add("RemoveUserFromDistributionGroupChecked");
                taskTable.Columns.Add("RemoveUserFromAdminRolesChecked");
                taskTable.Columns.Add("RemoveUserFromAdministrationRolesChecked");
                taskTable.Columns.Add("DeleteUserAccountChecked");
                taskTable.Columns.Add("DeleteUserfromRecyclebin");
                taskTable.Columns.Add("RestrictUser");

                taskTable.Columns.Add("TaskName");
                taskTable.Columns.Add("Description");
                taskTable.Columns.Add("TenantName");

                DataRow taskRow = taskTable.NewRow();

                taskRow["FeatureName"] = "De-provision Users";
                // This column holds the signed-in account from Valuestore. The local variable of
                // the same name below only builds the list of selected users for
                // SelectedDeprovisionUsers.
                taskRow["OnlineUserName"] = Valuestore.UserName;
                // With no selected users, the two selection columns are left unset in the row.
                if (dctDeprovisionUsersColl.Count > 0)
                {
                    string OnlineUserName = string.Empty;
                    string DeprovisionUserEmailAddress = string.Empty;
                    // Keys are user names, and the first element of each value array is that
                    // user's email address. Both are joined with semicolons in dictionary order,
                    // so user1 and user2 with addresses e1 and e2 give "user1;user2" and "e1;e2".
                    // The positions stay aligned for anything that splits them.
                    foreach (KeyValuePair<string, string[]> kvp in dctDeprovisionUsersColl)
                    {
                        string userName1 = kvp.Key;
                        if (String.IsNullOrEmpty(OnlineUserName))
                        {
                            OnlineUserName = userName1;
                            DeprovisionUserEmailAddress = kvp.Value[0].ToString();
                        }
                        else
                        {
                            OnlineUserName = OnlineUserName + ";" + userName1;
                            DeprovisionUserEmailAddress = DeprovisionUserEmailAddress + ";" + kvp.Value[0].ToString();
                        }
                    }
                    taskRow["SelectedDeprovisionUsers"] = OnlineUserName;
                    taskRow["SelectedDeprovisionEmailAddress"] = DeprovisionUserEmailAddress;
                }

                taskRow["ResetUserPasswordChecked"] = ChkResetuserpassword.IsChecked;
                // This column is written as true whatever the state of the form's controls.
                taskRow["SendEmailResetPassword"] = true;

                // Same semicolon join as above. An empty list is stored as an empty string rather
                // than left unset.
                if (lstEmailAddrCol.Count > 0)
                {
                    string EmailAddressCollString = string.Empty;
                    foreach (string emailAddr1 in lstEmailAddrCol)
                    {
                        if (String.IsNullOrEmpty(EmailAddressCollString))
                        {
                            EmailAddressCollString = emailAddr1;
                        }
                        else
                        {
                            EmailAddressCollString = EmailAddressCollString + ";" + emailAddr1;
                        }
                    }
                    taskRow["SendEmailAddressCollection"] = EmailAddressCollString;
                }
                else
                {
                    taskRow["SendEmailAddressCollection"] = "";
                }
                taskRow["ForceUserPasswordChange"] = ChkForceChangePassword.IsChecked;
                taskRow["WipeMobileDeviceChecked"] = ChkRemovemobiledevices.IsChecked;
                taskRow["RemoveLicenseChecked"] = ChkRemoveLicenses.IsChecked;

                taskRow["ReplaceAccountChecked"] = ChkReplacementAccount.IsChecked;

                taskRow["GrantFullAccessToUserForAdminChecked"] = ChkGrantFullAccessforadmin.IsChecked;
                // The comparison with true is needed because IsChecked is a nullable bool. Null is
                // treated like unchecked, and the dependent text column is then cleared.
                if (ChkGrantFullAccessforadmin.IsChecked == true)
                {
                    taskRow["GrantFullAccesstoRunAsAccount"] = cboGrantaccesstoOutlookProfiles.Text;
                }
                else
                {
                    taskRow["GrantFullAccesstoRunAsAccount"] = "";
                }

                taskRow["ArchiveUserMailboxChecked"] = ChkArchiveUserMailbox.IsChecked;
                if (ChkArchiveUserMailbox.IsChecked == true)
                {
                    // The run-as account for the mailbox archive is the Outlook profile chosen
                    // in its Run As combo box.
                    taskRow["ArchiveUserRunAsAccountName"] = cboArchiveUserOutlookProfiles.Text;

                    // strExportOverwriteCondition is a field, so when none of the three radio
                    // buttons is checked it keeps whatever value it already held and that value is
                    // saved.
                    taskRow["ArchiveUserExportLocation"] = txtExportLocation.Text;
                    if (rbtnArchiveUserSkipExport.IsChecked == true)
                    {
                        strExportOverwriteCondition = "skip";
                    }
                    else if (rbtnArchiveUserUseSameFileExport.IsChecked == true)
                    {
                        strExportOverwriteCondition = "use";
                    }
                    else if (rbtnArchiveUserRenamefileforExport.IsChecked == true)
                    {
                        strExportOverwriteCondition = "rename";
                    }
                    taskRow["ArchiveUserOverwriteCondition"] = strExportOverwriteCondition;
                }
                else
                {
                    // The dependent columns are blanked when the option is off, so the row never
                    // carries archive details for a disabled option.
                    taskRow["ArchiveUserRunAsAccountName"] = "";
                    taskRow["ArchiveUserExportLocation"] = "";
                    taskRow["ArchiveUserOverwriteCondition"] = "";
                }

                // OneDrive access and OneDrive archive each store the admin URL chosen in their
                // own combo box; the archive also stores the local target folder from its text
                // box.
                taskRow["GrantAccessToUserOneDriveChecked"] = ChkGrantAccesstoUserOnedrive.IsChecked;
                if (ChkGrantAccesstoUserOnedrive.IsChecked == true)
                {
                    taskRow["GrantOneDriveAccess"] = cboAdminUrlforODAccess.Text;
                }
                else
                {
                    taskRow["GrantOneDriveAccess"] = "";
                }

                taskRow["ArchiveUserOneDriveChecked"] = ChkArchiveOneDriveContent.IsChecked;
                if (ChkArchiveOneDriveContent.IsChecked == true)
                {
                    taskRow["ArchiveOneDriveURL"] = cboAdminUrlforODArchive.Text;
                    taskRow["ArchiveOneDriveLocation"] = txtArchiveLocation.Text;
                }
                else
                {
                    taskRow["ArchiveOneDriveURL"] = "";
                    taskRow["ArchiveOneDriveLocation"] = "";
                }

                // Each of these controls is read in its own try, so a failure on one neither skips
                // the others nor aborts the save.
                try
                {
                    taskRow["CopyRolePermissionsChecked"] = ChkCopyRolePermissions.IsChecked;
                }
                catch { }

                try
                {
                    taskRow["CopyAdminRolePermissionsChecked"] = ChkCopyAdminRolePermissions.IsChecked;
                }
                catch { }

                try
                {
                    taskRow["CopyGroupMembershipChecked"] = ChkCopyGroups.IsChecked;
                }
                catch { }

                // Only the flags go into the main row; the user-to-address pairs behind forwarding
                // are written to ForwardAddressDetails.xml further down.
                taskRow["ForwardEmailAddressChecked"] = ChkForwardingEmailAddress.IsChecked;
                taskRow["StopForwardAddressChecked"] = ChkStopEmailForward.IsChecked;

                taskRow["ConvertUsertoSharedMailboxChecked"] = ChkConvertUsertoSharedMailbox.IsChecked;
                taskRow["RemoveUserFromDistributionGroupChecked"] = ChkRemoveDistributionGroups.IsChecked;
                taskRow["RemoveUserFromAdminRolesChecked"] = ChkRemoveAdministrationRoles.IsChecked;
                // The two near-identical column names map to different controls: AdminRoles to
                // ChkRemoveAdministrationRoles, and AdministrationRoles to
                // ChkRemoveADAdministrationRoles. Keep that pairing when changing either side.
                taskRow["RemoveUserFromAdministrationRolesChecked"] = ChkRemoveADAdministrationRoles.IsChecked;

                taskRow["DeleteUserAccountChecked"] = ChkDeleteuser.IsChecked;
                taskRow["DeleteUserfromRecyclebin"] = ChkDeleteUserfromRecycleBin.IsChecked;

                taskRow["RestrictUser"] = ChkRestrictuser.IsChecked;
                // The task name is also stored inside the file. Description is always empty, and
                // TenantName comes from Valuestore.
                taskRow["TaskName"] = TaskName;
                taskRow["Description"] = "";
                taskRow["TenantName"] = Valuestore.TenantName;

                // The row must be added before WriteXml, which writes only the table's rows. The
                // file lands at filepath\TaskName\TaskName.xml, in the per-task folder that also
                // receives every side file below.
                taskTable.Rows.Add(taskRow);
                if (!Directory.Exists(string.Format("{0}\\{1}", filepath, TaskName)))
                {
                    Directory.CreateDirectory(string.Format("{0}\\{1}", filepath, TaskName));
                }
                taskTable.WriteXml(filepath + @"\" + TaskName + @"\" + TaskName + ".xml");
                #region Task Additional Settings
                if (!Directory.Exists(string.Format("{0}\\{1}", filepath, TaskName)))
                {
                    Directory.CreateDirectory(string.Format("{0}\\{1}", filepath, TaskName));
                }
                #endregion

                #region CopyRolePermissions
                // Each copy option writes one row per dictionary entry, with the key as the source
                // address and the first value element as the target. An exception here is
                // swallowed, so the main task file still counts as saved.
                try
                {
                    if (ChkCopyRolePermissions.IsChecked == true)
                    {
                        DataTable copyPermTable = new DataTable("CopyRolePermissions");
                        copyPermTable.Columns.Add("SelectedCopyFromAddress");
                        copyPermTable.Columns.Add("CopyToAddress");
                        foreach (KeyValuePair<string, string[]> kvp in dctCopyPermEmailAddrCol)
                        {
                            DataRow copyPermRow = copyPermTable.NewRow();

                            copyPermRow["SelectedCopyFromAddress"] = kvp.Key.ToString();
                            copyPermRow["CopyToAddress"] = kvp.Value[0].ToString();
                            copyPermTable.Rows.Add(copyPermRow);
                        }
                        // AcceptChanges commits the added rows so they are written as current
                        // data.
                        copyPermTable.AcceptChanges();
                        copyPermTable.WriteXml(filepath + @"\" + TaskName + "\\CopyRolePermDetails.xml");
                    }
                }
                catch { }
                #endregion

                #region CopyAdminRolePermissions
                try
                {
                    if (ChkCopyAdminRolePermissions.IsChecked == true)
                    {
                        // The table keeps the name CopyRolePermissions, which becomes the XML
                        // element name. This file and the group-membership file therefore share
                        // element names with CopyRolePermDetails.xml and are told apart only by
                        // file name.
                        DataTable copyAdminRolePermTable = new DataTable("CopyRolePermissions");
                        copyAdminRolePermTable.Columns.Add("SelectedCopyFromAddress");
                        copyAdminRolePermTable.Columns.Add("CopyToAddress");
                        foreach (KeyValuePair<string, string[]> kvp in dctCopyAdminPermEmailAddrCol)
                        {
                            DataRow copyAdminRolePermRow = copyAdminRolePermTable.NewRow();

                            copyAdminRolePermRow["SelectedCopyFromAddress"] = kvp.Key.ToString();
                            copyAdminRolePermRow["CopyToAddress"] = kvp.Value[0].ToString();
                            copyAdminRolePermTable.Rows.Add(copyAdminRolePermRow);
                        }
                        copyAdminRolePermTable.AcceptChanges();
                        copyAdminRolePermTable.WriteXml(filepath + @"\" + TaskName + "\\CopyAdminRolePermDetails.xml");
                    }
                }
                catch { }
                #endregion

                #region CopyGroupMembership
                try
                {
                    if (ChkCopyGroups.IsChecked == true)
                    {
                        DataTable copyGroupMembershipTable = new DataTable("CopyRolePermissions");
                        copyGroupMembershipTable.Columns.Add("SelectedCopyFromAddress");
                        copyGroupMembershipTable.Columns.Add("CopyToAddress");
                        foreach (KeyValuePair<string, string[]> kvp in dctCopyGroupMembershipAddrCol)
                        {
                            DataRow copyGroupMembershipRow = copyGroupMembershipTable.NewRow();

                            copyGroupMembershipRow["SelectedCopyFromAddress"] = kvp.Key.ToString();
                            copyGroupMembershipRow["CopyToAddress"] = kvp.Value[0].ToString();
                            copyGroupMembershipTable.Rows.Add(copyGroupMembershipRow);
                        }
                        copyGroupMembershipTable.AcceptChanges();
                        copyGroupMembershipTable.WriteXml(filepath + @"\" + TaskName + "\\CopyGroupMembershipDetails.xml");
                    }
                }
                catch { }
                #endregion

                // Unlike the copy sections, this block has no try of its own. An error writing the
                // forwarding details reaches the outer catch, makes the result false and skips
                // SaveReplaceDetails and the recent-list writes.
                if (ChkForwardingEmailAddress.IsChecked == true)
                {
                    #region ForwardAddressDetails
                    DataTable forwardAddressTable = new DataTable("ForwardingProperties");
                    forwardAddressTable.Columns.Add("SelectedForwardUserName");
                    forwardAddressTable.Columns.Add("ForwardEmailAddress");
                    foreach (KeyValuePair<string, string[]> kvp in dctForwardEmailAddrCol)
                    {
                        DataRow forwardAddressRow = forwardAddressTable.NewRow();

                        forwardAddressRow["SelectedForwardUserName"] = kvp.Key.ToString();
                        forwardAddressRow["ForwardEmailAddress"] = kvp.Value[0].ToString();
                        forwardAddressTable.Rows.Add(forwardAddressRow);
                    }
                    forwardAddressTable.AcceptChanges();
                    forwardAddressTable.WriteXml(filepath + @"\" + TaskName + "\\ForwardAddressDetails.xml");
                    #endregion
                }
                // SaveReplaceDetails reads the TaskName set above and writes into the folder
                // created above, so it must run after them.
                if (ChkReplacementAccount.IsChecked == true)
                {
                    SaveReplaceDetails();
                }

                // These two writes run only when every earlier step without its own try has
                // succeeded.
                WriteRecentSites();
                WriteRecentArchiveLocation();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveTaskAsXml", ex.Message);
                blnSaveDone = false;
            }
            return blnSaveDone;
        }
        #endregion

        #region SaveReplaceDetails
        /// <summary>
        /// Writes one row per entry of UserReplaceAdditionalDetailsClass to ReplaceDetails.xml in
        /// the current task folder. Errors are only logged, so SaveTaskAsXml still returns true
        /// when this fails.
        /// </summary>
        private void SaveReplaceDetails()
        {
            try
            {
                // The folder is resolved the same way as in SaveTaskAsXml, so both land in the
                // same place only while settings.xml is unchanged between the calls.
                string filepath = string.Empty;
                var roamingdirpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(roamingdirpath))
                {
                    Directory.CreateDirectory(roamingdirpath);
                }
                string roamingSettingsXMLFile = string.Format("{0}\\settings.xml", roamingdirpath);
                if (!File.Exists(roamingSettingsXMLFile))
                {
                    filepath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "De-provision Users");
                }
                else
                {
                    XDocument hashdoc = XDocument.Load(roamingSettingsXMLFile);
                    foreach (XElement DocumentPath in hashdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            filepath = string.Format("{0}\\{1}\\{2}", DocumentPath.Element("Location").Value, "Task Settings", "De-provision Users");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                #region Task Settings for De-Provision Users

                DataTable taskTable = new DataTable("ReplaceProperties");
                taskTable.Columns.Add(new DataColumn("SelectedUserName"));

                taskTable.Columns.Add(new DataColumn("ReplaceFirstName"));

                taskTable.Columns.Add(new DataColumn("ReplaceLastName"));

                taskTable.Columns.Add(new DataColumn("ReplaceDisplayName"));

                taskTable.Columns.Add(new DataColumn("ReplaceUserName"));

                taskTable.Columns.Add(new DataColumn("ReplaceJobTitle"));

                taskTable.Columns.Add(new DataColumn("ReplaceDepartment"));

                taskTable.Columns.Add(new DataColumn("ReplaceOffice"));

                taskTable.Columns.Add(new DataColumn("ReplaceOfficePhone"));

                taskTable.Columns.Add(new DataColumn("ReplaceMobilePhone"));

                taskTable.Columns.Add(new DataColumn("ReplaceFaxNumber"));

                taskTable.Columns.Add(new DataColumn("ReplaceStreetAddress"));

                taskTable.Columns.Add(new DataColumn("ReplaceCity"));

                taskTable.Columns.Add(new DataColumn("ReplaceStateorProvince"));

                taskTable.Columns.Add(new DataColumn("ReplaceZIPorPostal"));

                taskTable.Columns.Add(new DataColumn("ReplaceCountryorRegion"));
                // An empty collection still writes the file, just with no row elements.
                foreach (UserDeprovisionReplaceDetails item in UserReplaceAdditionalDetailsClass)
                {
                    DataRow taskRow = taskTable.NewRow();
                    taskRow["SelectedUserName"] = item.SelectedUserName;
                    taskRow["ReplaceFirstName"] = item.FirstName;
                    taskRow["ReplaceLastName"] = item.LastName;
                    taskRow["ReplaceDisplayName"] = item.DisplayName;
                    taskRow["ReplaceUserName"] = item.UserName;
                    taskRow["ReplaceJobTitle"] = item.JobTitle;
                    taskRow["ReplaceDepartment"] = item.Department;
                    taskRow["ReplaceOffice"] = item.Office;
                    taskRow["ReplaceOfficePhone"] = item.OfficePhone;
                    taskRow["ReplaceMobilePhone"] = item.MobilePhone;
                    taskRow["ReplaceFaxNumber"] = item.FaxNumber;
                    taskRow["ReplaceStreetAddress"] = item.StreetAddress;
                    taskRow["ReplaceCity"] = item.City;
                    taskRow["ReplaceStateorProvince"] = item.State;
                    taskRow["ReplaceZIPorPostal"] = item.ZipCode;
                    taskRow["ReplaceCountryorRegion"] = item.Country;

                    taskTable.Rows.Add(taskRow);
                }
                // This relies on the filepath\TaskName folder already existing, because it is not
                // created here. Called before SaveTaskAsXml, WriteXml throws and the catch logs
                // it.
                taskTable.WriteXml(filepath + @"\" + TaskName + @"\" + "ReplaceDetails.xml");
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveReplaceDetails", ex.Message);
            }
        }
        #endregion

        #region ScheduleSettingsXml
        /// <summary>
        /// Stores the schedule as ScheduleDetails.xml beside the task file through the scheduler's
        /// own SaveTaskSettingsToXMLFile. Like SaveReplaceDetails, it needs TaskName set and its
        /// folder created beforehand, and it only logs failures.
        /// </summary>
        private void ScheduleSettingsXml(PelveraTaskScheduler.ScheduleTaskSettings scheduleSettings)
        {
            try
            {
                string filepath = string.Empty;
                var roamingdirpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(roamingdirpath))
                {
                    Directory.CreateDirectory(roamingdirpath);
                }
                string roamingSettingsXMLFile = string.Format("{0}\\settings.xml", roamingdirpath);
                if (!File.Exists(roamingSettingsXMLFile))
                {
                    filepath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "De-provision Users");
                }
                else
                {
                    XDocument hashdoc = XDocument.Load(roamingSettingsXMLFile);
                    foreach (XElement DocumentPath in hashdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            filepath = string.Format("{0}\\{1}\\{2}", DocumentPath.Element("Location").Value, "Task Settings", "De-provision Users");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                scheduleSettings.SaveTaskSettingsToXMLFile(filepath + @"\" + TaskName + @"\" + "ScheduleDetails.xml");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ScheduleSettingsXml", ex.Message);
            }
        }
        #endregion

        #region taskExists

        /// <summary>
        /// Takes a folder path, not a file path, and reports whether that folder exists;
        /// SaveTaskAsXml passes filepath\TaskName.
        /// </summary>
        public Boolean taskExists(string filePath)
        {
            if (Directory.Exists(filePath))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region WebBrowserDeprovsion_Loaded

        /// <summary>
        /// Builds and shows the summary once the browser control has loaded.
        /// </summary>
        private void WebBrowserDeprovsion_Loaded(object sender, RoutedEventArgs e)
        {
            LoadInputContents();
        }
        #endregion

        #region LoadInputContents

        /// <summary>
        /// The order matters: OnBeginLoad runs first, OnLoad appends the body content, and
        /// OnEndLoad closes the document and sends it to the browser.
        /// </summary>
        private void LoadInputContents()
        {
            OnBeginLoad();
            OnLoad();
            OnEndLoad();
        }
        #endregion

        #region OnEndLoad

        public void OnEndLoad()
        {
            _documentTextBuilder.AppendLine("</HTML>");
            // NavigateToString renders the built HTML string directly, with no file involved.
            WebBrowserDeprovsion.NavigateToString(_documentTextBuilder.ToString());
            // The builder is cleared and then set to null. Anything that appends after this needs
            // a new builder assigned first, or it throws NullReferenceException.
            _documentTextBuilder.Remove(0, _documentTextBuilder.Length);
            _documentTextBuilder = null;
        }
        #endregion

        #region OnLoad

        /// <summary>
        /// Loading Real data based on the input from the form
        /// </summary>
        public void OnLoad()
        {
            // Opens the body before WriteSettings appends every section.
            _documentTextBuilder.AppendLine("<BODY>");
            WriteSettings();
        }

        #endregion

        #region WriteSettings

        /// <summary>
        /// The summary is built from the bln* option fields and the user and replace collections,
        /// not from the checkboxes, so it shows whatever those fields hold at load time. An
        /// exception is logged, and OnEndLoad still finishes the page with whatever had been
        /// appended.
        /// </summary>
        private void WriteSettings()
        {
            try
            {
                #region editable
                if (dctDeprovisionUsersColl.Count > 0)
                {
                    StartParagraph();
                    WriteTableTitle("De-Provision Users");
                    StartTable();
                    Boolean isAddressWritten = false;
                    // Only the first row carries the Selected User(s) label. Later rows get an
                    // empty label cell, so the names read as one list under it.
                    foreach (KeyValuePair<string, string[]> kvp in dctDeprovisionUsersColl)
                    {
                        if (!isAddressWritten)
                        {
                            isAddressWritten = true;
                            // Both flags are false, so angle brackets in user names are escaped
                            // and no link is made.
                            AddTableRow("Selected User(s)", kvp.Key, false, false);
                        }
                        else
                        {
                            AddTableRow(string.Empty, kvp.Key, false, false);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }
                #endregion

                #region De-provision Tasks
                // This heading is written even when no option field is set.
                WriteTableTitle("De-Provision Tasks to be performed:");
                // The first group of options writes a heading plus an empty bordered table. The
                // options from shared mailbox onward write only the heading inside the paragraph.
                if (blnResetUserPassword)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Reset user password");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }
                if (blnWipeMobileDevice)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Remove access from mobile device");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }
                if (blnReplaceAccount)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Replace user account with another account");

                    // Writes one table per replacement entry, headed by the selected user in bold.
                    // Each field gets a row only when it is non-null and non-empty, so a blank
                    // field leaves no row.
                    if (UserReplaceAdditionalDetailsClass.Count > 0)
                    {
                        foreach (UserDeprovisionReplaceDetails item in UserReplaceAdditionalDetailsClass)
                        {
                            StartTable();
                            String username = item.SelectedUserName.ToString();
                            // AddTableRowTitle writes its value without escaping, unlike the
                            // AddTableRow rows that follow.
                            AddTableRowTitle("Selected User:", username, false, false);
                            if (item.FirstName != null && !String.IsNullOrEmpty(item.FirstName.ToString()))
                                AddTableRow("First Name", item.FirstName.ToString(), false, false);

                            if (item.LastName != null && !String.IsNullOrEmpty(item.LastName.ToString()))
                                AddTableRow("Last Name", item.LastName.ToString(), false, false);

                            if (item.DisplayName != null && !String.IsNullOrEmpty(item.DisplayName.ToString()))
                                AddTableRow("Display Name", item.DisplayName.ToString(), false, false);

                            if (item.UserName != null && !String.IsNullOrEmpty(item.UserName.ToString()))
                                AddTableRow("User Name", item.UserName.ToString(), false, false);

                            if (item.JobTitle != null && !String.IsNullOrEmpty(item.JobTitle.ToString()))
                                AddTableRow("Job Title", item.JobTitle.ToString(), false, false);

                            if (item.Department != null && !String.IsNullOrEmpty(item.Department.ToString()))
                                AddTableRow("Department", item.Department.ToString(), false, false);

                            if (item.Office != null && !String.IsNullOrEmpty(item.Office.ToString()))
                                AddTableRow("Office", item.Office.ToString(), false, false);

                            if (item.OfficePhone != null && !String.IsNullOrEmpty(item.OfficePhone.ToString()))
                                AddTableRow("Office Phone", item.OfficePhone.ToString(), false, false);

                            if (item.MobilePhone != null && !String.IsNullOrEmpty(item.MobilePhone.ToString()))
                                AddTableRow("Mobile Phone", item.MobilePhone.ToString(), false, false);

                            if (item.FaxNumber != null && !String.IsNullOrEmpty(item.FaxNumber.ToString()))
                                AddTableRow("Fax Number", item.FaxNumber.ToString(), false, false);

                            if (item.StreetAddress != null && !String.IsNullOrEmpty(item.StreetAddress.ToString()))
                                AddTableRow("Street Address", item.StreetAddress.ToString(), false, false);

                            if (item.City != null && !String.IsNullOrEmpty(item.City.ToString()))
                                AddTableRow("City", item.City.ToString(), false, false);

                            if (item.State != null && !String.IsNullOrEmpty(item.State.ToString()))
                                AddTableRow("State or Province", item.State.ToString(), false, false);

                            if (item.ZipCode != null && !String.IsNullOrEmpty(item.ZipCode.ToString()))
                                AddTableRow("ZIP or Postal", item.ZipCode.ToString(), false, false);

                            if (item.Country != null && !String.IsNullOrEmpty(item.Country.ToString()))
                                AddTableRow("Country or Region", item.Country.ToString(), false, false);

                            EndTable();
                        }
                    }
                    EndParagraph();
                }

                if (blnGrantUserAccesstoAdmin)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Grant full access to administrator for user mailbox");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }
                if (blnArchiveMailbox)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Archive user mailbox to PST");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }
                if (blnGrantAccesstoAdmintoUserOnedrive)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Grant access to administrator for user OneDrive");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }
                if (blnArchiveUserOneDrive)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Archive user OneDrive content");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }
                if (blnForwardAddresstoAnotherMailbox)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Forward user incoming emails");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }
                if (blnConverttoSharedMailbox)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Convert user mailbox to shared mailbox");
                    EndParagraph();
                }
                if (blnRemoveUserfromDistributionGroups)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Remove user from distribution groups");
                    EndParagraph();
                }
                if (blnRemoveUserfromAdminRoles)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Remove user from admin roles");
                    EndParagraph();
                }
                if (blnDeleteUser)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Delete user account");
                    EndParagraph();
                }
                if (blnRestrictUser)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Restrict user access");
                    EndParagraph();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exporttasksettings", "writetasksettings", ex.Message);
            }
        }

        #endregion

        #region EndTable
        /// <summary>
        /// Closes a table opened by StartTable; each StartTable needs one matching call here, or
        /// the HTML tables nest wrongly.
        /// </summary>
        private void EndTable()
        {
            _documentTextBuilder.AppendLine("\t</TABLE>");
        }
        #endregion

        #region EndParagraph
        /// <summary>
        /// Closes the paragraph opened by StartParagraph; the two calls are used in pairs around
        /// each section.
        /// </summary>
        private void EndParagraph()
        {
            _documentTextBuilder.AppendLine("</P>");
        }
        #endregion

        #region AddTableRow
        /// <summary>
        /// Appends one two-cell row: the label in a left-aligned 40% cell and the value in the
        /// second cell. Unless manualHyperTextEscaping is set, the value has its angle brackets
        /// escaped, so "a&lt;b" becomes "a&amp;lt;b". The label is written as is.
        /// </summary>
        private void AddTableRow(string name, string value, bool isLinkText = false, bool manualHyperTextEscaping = false)
        {
            _documentTextBuilder.AppendLine("\t<TR>");
            _documentTextBuilder.AppendLine(
                "\t<TD WIDTH=40%>"
                +
                "<P ALIGN=LEFT>" + name + "</P>"
                +
                "</TD>");

            if (!manualHyperTextEscaping)
            {
                value = value.Replace("<", "&lt;");
                value = value.Replace(">", "&gt;");
            }

            // isLinkText wraps the value in a link to the fixed target ViewMetadataExportPath, and
            // the label Batch descriptor file alone gets the viewbatchfile link. Both targets are
            // fixed names, not URLs built from the value.
            if (isLinkText)
            {
                _documentTextBuilder.AppendLine(
                    "\t<TD>"
                    +
                    "<A HREF=ViewMetadataExportPath>" + value + "</A>"
                    +
                    "</TD>");
            }
            else if (name == "Batch descriptor file")
            {
                _documentTextBuilder.AppendLine(
                    "\t<TD>"
                    + "<A HREF=viewbatchfile>" + value + "</A>"
                    + "</TD>");
            }
            else
            {
                _documentTextBuilder.AppendLine(
                    "\t<TD>"
                    + value
                    + "</TD>");
            }
            _documentTextBuilder.AppendLine("\t</TR>");
            // The blank line only spaces the HTML source and has no effect on rendering.
            _documentTextBuilder.AppendLine("");

        }
        #endregion

        #region AddTableRowTitle
        /// <summary>
        /// Same layout as AddTableRow, with both label and value in bold; the value is written
        /// without escaping and without links.
        /// </summary>
        private void AddTableRowTitle(string name, string value, bool isLinkText = false, bool manualHyperTextEscaping = false)
        {
            _documentTextBuilder.AppendLine("\t<TR>");
            _documentTextBuilder.AppendLine(
                "\t<TD WIDTH=40%>"
                +
                "<P ALIGN=LEFT>" + "<B>" + name + "</B>" + "</P>"
                +
                "</TD>");
            _documentTextBuilder.AppendLine("\t<TD>" + "<B>" + value + "</B>" + "</TD>");
            _documentTextBuilder.AppendLine("\t</TR>");
            _documentTextBuilder.AppendLine("");
        }
        #endregion

        #region StartTable
        /// <summary>
        /// BORDER=1 with RULES=NONE draws only the outer frame, in the system button-face colour,
        /// with no lines between cells. The table spans the full width and must be closed by
        /// EndTable.
        /// </summary>
        private void StartTable()
        {
            _documentTextBuilder.AppendLine("\t<TABLE WIDTH=100% BORDER=1 CELLPADDING=4 CELLSPACING=0 RULES=NONE BORDERCOLOR=BUTTONFACE>");
        }
        #endregion

        #region WriteTableContentText
        /// <summary>
        /// Appends the given text verbatim with a line break, without any escaping.
        /// </summary>
        private void WriteTableContentText(string content)
        {
            _documentTextBuilder.AppendLine(content);
        }
        #endregion

        #region WriteTableTitle
        /// <summary>
        /// Writes a complete one-cell table, opened and closed here, with the title in bold on the
        /// system button-face background. It can therefore sit between other tables without a
        /// matching EndTable call. The title is not escaped.
        /// </summary>
        private void WriteTableTitle(string title)
        {
            _documentTextBuilder.AppendLine("<TABLE BORDER=0 BORDERCOLOR=\"#000000\" CELLPADDING=4 CELLSPACING=0 >");
            _documentTextBuilder.AppendLine("<TR><TD style=background-color:buttonface;Color:buttontext;>" + "<P><B>" + title + "</B></P>" + "</TD></TR>");
            _documentTextBuilder.AppendLine("</TABLE>");
        }
        #endregion
    }
}
