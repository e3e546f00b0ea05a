/*
 * Part of a Windows Forms runner that deprovisions one directory user. It loads the task's tenant
 * credentials from a local XML settings file into the shared Valuestore, reads replacement-user
 * details from XML, and lists a user's group memberships through Microsoft Graph. It also strips
 * licenses and resets passwords through the Azure AD Graph client. The methods share form state
 * such as taskDetails, DeprovisionUserEmailAddress, logFolder, stopwatch, startTime, endTime and
 * taskCancelled. When the background worker ends, OnWorkerCompleted stops the timers, stamps the
 * end time, writes a history file and closes the form, while UpdateElapsedTime shows the running
 * time until then. Failures are caught and logged inside the methods rather than thrown to
 * callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Security;
using System.Windows.Forms;
using System.Xml.Linq;
using DirectoryModels;
using MailSuite.Support;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using Microsoft.Graph;
using Pelvera.Office.Application.Logging;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace DeprovisionTaskRunner
{
    public partial class DeprovisionTaskRunner : System.Windows.Forms.Form
    {
        /// <summary>
        /// Scans ServerSettings.XML for rows whose TenantName equals taskDetails.TenantName and
        /// copies the row's user name, authentication mode and application identifiers into
        /// Valuestore. It then looks up that user's stored password in the profile manager. The
        /// copy done depends on Valuestore.DBType; values other than 0, 1 or 2 leave Valuestore
        /// untouched, as do a missing file or no matching row. If several rows match, each is
        /// processed in turn and the last one's values remain.
        /// </summary>
        private void LoadTenantCredentials()
        {
            try
            {
                // appPath starts empty, so the check below always resolves it through
                // Common.ApplicationPath.
                string appPath = string.Empty;
                string responseFromServer = string.Empty;

                DataSet dsTenantDetails = new DataSet();
                // This table is reassigned from the loaded DataSet below, so the rows that are
                // read follow the file's own schema, not these hand-built columns.
                DataTable dtTenantDetails = new DataTable("tblExchServerSettings");

                DataColumn TenantColumn = new DataColumn("TenantName");
                dtTenantDetails.Columns.Add(TenantColumn);

                TenantColumn = new DataColumn("UserName");
                dtTenantDetails.Columns.Add(TenantColumn);

                TenantColumn = new DataColumn("URL");
                dtTenantDetails.Columns.Add(TenantColumn);

                TenantColumn = new DataColumn("CredValues");
                dtTenantDetails.Columns.Add(TenantColumn);

                TenantColumn = new DataColumn("Description");
                dtTenantDetails.Columns.Add(TenantColumn);


                if (string.IsNullOrEmpty(appPath))
                {
                    appPath = Common.ApplicationPath("ServerSettings.XML");
                }

                if (File.Exists(appPath))
                {
                    // ReadXml infers tables from the file; unless the file contains a table named
                    // tblExchServerSettings, the lookup on the next line returns null and nothing
                    // is loaded.
                    dsTenantDetails.ReadXml(appPath);
                    dtTenantDetails = dsTenantDetails.Tables["tblExchServerSettings"];
                    if (dtTenantDetails != null && dtTenantDetails.Rows.Count > 0)
                    {
                        // dtvalues gathers a normalized copy of the matched row for the DBType 0
                        // path; it stays local to this method.
                        DataTable dtvalues = new DataTable();
                        dtvalues.Columns.Add("TenantName");
                        dtvalues.Columns.Add("UserName");
                        dtvalues.Columns.Add("Description");
                        dtvalues.Columns.Add("Authentication");
                        dtvalues.Columns.Add("TenantId");
                        dtvalues.Columns.Add("ApplicationId");
                        dtvalues.Columns.Add("RedirectUrl");

                        foreach (DataRow dr in dtTenantDetails.Rows)
                        {
                            // Ordinal, case-sensitive comparison, so a tenant name that differs
                            // only in letter case does not match.
                            if (dr["TenantName"].ToString() == taskDetails.TenantName)
                            {

                                if (Valuestore.DBType == 0)
                                {
                                    DataRow drvalues = dtvalues.NewRow();
                                    drvalues[0] = dr["TenantName"].ToString();
                                    drvalues[1] = dr["UserName"].ToString();
                                    drvalues[2] = dr["Description"].ToString();
                                    // Defaults used when the settings row was written without the
                                    // authentication and application columns.
                                    drvalues["Authentication"] = "Single Factor Authentication";
                                    drvalues["TenantId"] = string.Empty;
                                    drvalues["ApplicationId"] = string.Empty;
                                    drvalues["RedirectUrl"] = string.Empty;

                                    // Indexing a column the file lacks throws, and the empty catch
                                    // keeps the defaults. Copies done before the missing column
                                    // stay applied: if Authentication exists but TenantId does
                                    // not, the mode is copied while TenantId, ApplicationId and
                                    // RedirectUrl stay empty.
                                    try
                                    {
                                        drvalues["Authentication"] = dr["Authentication"].ToString();
                                        drvalues["TenantId"] = dr["TenantId"].ToString();
                                        drvalues["ApplicationId"] = dr["ApplicationId"].ToString();
                                        drvalues["RedirectUrl"] = dr["RedirectUrl"].ToString();
                                    }
                                    catch
                                    {

                                    }

                                    Valuestore.TenantId = drvalues["TenantId"].ToString();
                                    Valuestore.ApplicationId = drvalues["ApplicationId"].ToString();
                                    Valuestore.RedirectUrl = drvalues["RedirectUrl"].ToString();
                                    // This branch sets neither Valuestore.TenantName nor
                                    // Valuestore.Url, unlike the DBType 1 and 2 branches.
                                    Valuestore.UserName = drvalues["UserName"].ToString(); ;

                                    // Only the exact text "Multi Factor Authentication" turns MFA
                                    // on; any other value, including empty, turns it off.
                                    if (drvalues["Authentication"].ToString() == "Multi Factor Authentication")
                                        Valuestore.UseMFA = true;
                                    else
                                        Valuestore.UseMFA = false;
                                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                                    {
                                        // The password comes from the profile stored under this
                                        // user name; the credential object's own copy is cleared
                                        // once it has been moved into Valuestore. If the returned
                                        // object is not a NetworkCredential, the cast throws, the
                                        // outer catch logs it, and the remaining rows are not
                                        // scanned.
                                        if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                        {
                                            NetworkCredential oNetCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                            Valuestore.Password = oNetCredential.Password;
                                            oNetCredential.Password = null;
                                        }
                                        else
                                        {
                                            // Overwriting with empty means a password loaded
                                            // earlier for another user does not carry over when no
                                            // profile exists.
                                            Valuestore.Password = string.Empty;

                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the row's user name is empty;
                                        // Valuestore.Password is left as it was.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                    }
                                    dtvalues.Rows.Add(drvalues);
                                    dtvalues.AcceptChanges();
                                }
                                else if (Valuestore.DBType == 1)
                                {
                                    // DBType 1 writes straight into Valuestore without building a
                                    // normalized row, and also sets TenantName and Url.
                                    Valuestore.UserName = dr["UserName"].ToString();
                                    Valuestore.TenantName = dr["TenantName"].ToString();
                                    Valuestore.Url = dr["URL"].ToString();
                                    string AuthenticationTypes = "Single Factor Authentication";
                                    // Unlike the DBType 0 path, nothing is reset first: if
                                    // TenantId is missing from the file, TenantId, ApplicationId
                                    // and RedirectUrl keep whatever Valuestore held before, while
                                    // the mode read just before the failure is still used.
                                    try
                                    {
                                        AuthenticationTypes = dr["Authentication"].ToString();
                                        Valuestore.TenantId = dr["TenantId"].ToString();
                                        Valuestore.ApplicationId = dr["ApplicationId"].ToString();
                                        Valuestore.RedirectUrl = dr["RedirectUrl"].ToString();
                                    }
                                    catch
                                    {

                                    }

                                    if (AuthenticationTypes == "Multi Factor Authentication")
                                        Valuestore.UseMFA = true;
                                    else
                                        Valuestore.UseMFA = false;
                                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                                    {
                                        if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                        {
                                            NetworkCredential oNetCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                            Valuestore.Password = oNetCredential.Password;
                                            oNetCredential.Password = null;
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
                                else if (Valuestore.DBType == 2)
                                {
                                Valuestore.UserName = dr["UserName"].ToString();
                                Valuestore.TenantName = dr["TenantName"].ToString();
                                Valuestore.Url = dr["URL"].ToString();
                                // DBType 2 reads no tenant or application identifiers; UseMFA
                                // starts false and becomes true only when the Authentication
                                // column exists and holds the multi-factor text.
                                Valuestore.UseMFA = false;
                                try
                                {
                                    if (dr["Authentication"].ToString() == "Multi Factor Authentication")
                                        Valuestore.UseMFA = true;
                                }
                                catch
                                {

                                }

                                if (!string.IsNullOrEmpty(Valuestore.UserName))
                                {
                                    if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                    {
                                        NetworkCredential oNetCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                        Valuestore.Password = oNetCredential.Password;
                                        oNetCredential.Password = null;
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
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Any unexpected error ends the whole scan; only the exception message is logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("DeprovisionTaskRunner", "ServiceTenantCredentials", ex.Message);
            }
        }

        /// <summary>
        /// Finds every user in selectedUser whose principal name equals CopytoAnotherUser, ignoring
        /// case, and asks Microsoft Graph for the ids of that user's groups. Each id also present
        /// in groupslist becomes a GroupRecord that pairs the source member with currentUsersid and
        /// currentUsermail, the member to be added. For example, if the user belongs to three
        /// groups and two of them appear in groupslist, two records come back. It returns an empty
        /// list when nothing matches, and on failure it returns the records gathered so far.
        /// </summary>
        private List<GroupRecord> GetUserGroupMemberships(string CopytoAnotherUser, string currentUsersid, string currentUsermail, List<Microsoft.Graph.User> selectedUser, Microsoft.Graph.GraphServiceClient graphclient, List<Microsoft.Azure.ActiveDirectory.GraphClient.IGroup> groupslist)
        {
            string strMethodName = "GetCurrentUserGroupMembership";
            List<GroupRecord> updatedGroupsList = new List<GroupRecord>();

            try
            {
                IEnumerable<Microsoft.Graph.User> foundUser = selectedUser.Cast<Microsoft.Graph.User>().Where(userName => userName.UserPrincipalName.ToLower() == CopytoAnotherUser.ToLower());
                if (foundUser.ToList().Count > 0)
                {
                    foreach (var currentUser in foundUser.ToList())
                    {
                        // Passing false for securityEnabledOnly includes groups that are not
                        // security groups. Result blocks the calling thread until Graph answers,
                        // and a failed request ends up in the outer catch.
                        IDirectoryObjectGetMemberGroupsCollectionPage memerGroups = graphclient.Users[currentUser.UserPrincipalName].GetMemberGroups(false).Request().PostAsync().Result;
                        foreach (string psobj in memerGroups)
                        {
                            try
                            {
                                // Group ids from Graph are compared with ObjectId in the Azure AD
                                // Graph list using ordinal string equality.
                                IEnumerable<Microsoft.Azure.ActiveDirectory.GraphClient.IGroup> group = groupslist.Cast<Microsoft.Azure.ActiveDirectory.GraphClient.IGroup>().Where(x => x.ObjectId == psobj);
                                if (group.ToList().Count > 0)
                                {
                                    // If groupslist holds the same ObjectId more than once, only
                                    // the first entry is used.
                                    Microsoft.Azure.ActiveDirectory.GraphClient.IGroup iGroup = group.ToList()[0];
                                    GroupRecord userGroupsDetails = new GroupRecord()
                                    {
                                        GroupObjectId = iGroup.ObjectId,
                                        GroupName = iGroup.DisplayName,
                                        GroupMail = iGroup.Mail,
                                        GroupMemberId = currentUser.Id,
                                        GroupMemberName = currentUser.UserPrincipalName,
                                        MemberIdToAdd = currentUsersid,
                                        EmailIdToAdd = currentUsermail
                                    };
                                    updatedGroupsList.Add(userGroupsDetails);


                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one group is logged twice, once as the message and
                                // once with the inner message, and the loop moves on to the next
                                // group id.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, new string[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                            }
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, new string[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
            }
            return updatedGroupsList;
        }
        /// <summary>
        /// Loads every user in the tenant page by page, then for each user whose principal name
        /// equals DeprovisionUserEmailAddress, ignoring case, calls AssignLicense with nothing to
        /// add and every currently assigned SKU to remove, leaving the account without licenses.
        /// </summary>
        private void RemoveUserLicenses()
        {
            string strMethodName = "DeprovisionTaskRunner_RemoveUserLicenses";
            try
            {
                string authResult = Common.GetAuthResult();
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                ActiveDirectoryClient activeDirectoryClient = Common.GetActiveDirectoryClient();
                List<IUser> userList = new List<IUser>();
                // Result blocks until the first page of users arrives.
                IPagedCollection<IUser> pagedCollection = activeDirectoryClient.Users.ExecuteAsync().Result;
                bool morePages = false;
                // Each pass copies the current page, then fetches the next one only while
                // MorePagesAvailable is true. For example, with three pages the loop runs three
                // times and stops after the last page reports no more.
                do
                {
                    morePages = false;
                    foreach (IUser objUser in pagedCollection.CurrentPage.ToList())
                    {
                        userList.Add(objUser);
                    }
                    // If there are more pages, load the next page.
                    if (pagedCollection.MorePagesAvailable)
                    {
                        pagedCollection = pagedCollection.GetNextPageAsync().Result;
                        morePages = true;
                    }
                } while (morePages);

                // The whole tenant is loaded before this filter runs, so the lookup cost grows
                // with the total user count, not with the number of matches.
                IEnumerable<IUser> foundUser = userList.Cast<IUser>().Where(userName => userName.UserPrincipalName.ToLower() == DeprovisionUserEmailAddress.ToLower());
                if (foundUser.ToList().Count > 0)
                {
                    foreach (IUser iuser in foundUser.ToList())
                    {
                        try
                        {
                            // licCol collects the SkuId of each assigned license; a license
                            // without a SkuId throws on Value and is handled by the per-user
                            // catch.
                            List<Guid> licCol = new List<Guid>();
                            IList<Microsoft.Azure.ActiveDirectory.GraphClient.AssignedLicense> refmodelspob = iuser.AssignedLicenses;
                            if (refmodelspob.ToList().Count > 0)
                            {
                                foreach (var refmod in refmodelspob.ToList())
                                {
                                    licCol.Add(refmod.SkuId.Value);
                                }
                            }
                            // The empty add list means the call only removes SKUs and assigns
                            // none.
                            List<Microsoft.Azure.ActiveDirectory.GraphClient.AssignedLicense> zz = new List<Microsoft.Azure.ActiveDirectory.GraphClient.AssignedLicense>
                            {

                            };
                            // A user with no licenses still gets the call, with both lists empty.
                            // Wait blocks until the directory accepts the change.
                            iuser.AssignLicenseAsync(zz, licCol.ToList()).Wait();
                        }
                        catch (Exception ex)
                        {
                            // A failure for one user is logged and the next matched user is still
                            // processed.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, new string[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, new string[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
            }
        }
        /// <summary>
        /// For each user in userslist whose principal name equals DeprovisionUserEmailAddress,
        /// ignoring case, sets a freshly generated password through the Azure AD Graph client and
        /// saves it. It then optionally emails the new password using the task's settings.
        /// </summary>
        private void ResetUserPasswords(List<Microsoft.Azure.ActiveDirectory.GraphClient.IUser> userslist, Microsoft.Azure.ActiveDirectory.GraphClient.ActiveDirectoryClient client)
        {
            try
            {
                Dictionary<string, string[]> UserDetailsList = new Dictionary<string, string[]>();
                try
                {
                    IEnumerable<Microsoft.Azure.ActiveDirectory.GraphClient.IUser> foundUser = userslist.Cast<IUser>().Where(userName => userName.UserPrincipalName.ToLower() == DeprovisionUserEmailAddress.ToLower());
                    string sPassword = string.Empty;

                    if (foundUser.ToList().Count > 0)
                    {
                        foreach (IUser user in foundUser.ToList())
                        {
                            // Membership.GeneratePassword(8, 1) yields an 8-character password
                            // with at least one non-alphanumeric character; a new one is made for
                            // each matched user.
                            sPassword = Membership.GeneratePassword(8, 1);
                            Microsoft.Azure.ActiveDirectory.GraphClient.PasswordProfile pass = new Microsoft.Azure.ActiveDirectory.GraphClient.PasswordProfile();
                            pass.Password = sPassword;
                            // Whether the user must pick a new password at next sign-in follows
                            // the task's ForceUserPasswordChange setting.
                            if (taskDetails.ForceUserPasswordChange)
                                pass.ForceChangePasswordNextLogin = true;
                            else
                                pass.ForceChangePasswordNextLogin = false;
                            user.PasswordProfile = pass;
                            // Wait blocks until the update is saved; a failure arrives wrapped in
                            // an AggregateException and is caught below, which also skips the
                            // email step.
                            user.UpdateAsync().Wait();
                        }
                    }
                    // sPassword holds the last generated password, or stays empty when no user
                    // matched; this step runs either way.
                    UserDetailsList.Add(DeprovisionUserEmailAddress, new string[] { sPassword });
                    // Mail goes out only when the task asks for it and its address collection is
                    // not empty; SendEmail receives the user's address and the new password.
                    if (taskDetails.SendEmailResetPassword && !string.IsNullOrEmpty(taskDetails.SendEmailAddressCollection))
                    {
                        SendEmail(DeprovisionUserEmailAddress, sPassword);
                    }

                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetUserPassword", ex.Message);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetUserPassword", new string[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetUserPassword", ex.Message);
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetUserPassword", new string[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
            }
        }
        private void HandleProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Runs when the background worker finishes, whether it completed or was cancelled. Timing
        /// stops first so the elapsed label freezes at the final value.
        /// </summary>
        private void OnWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            stopwatch.Stop();
            elapsedTimer.Stop();

            string action = string.Empty;
            try
            {
                if (taskCancelled)
                {
                    // The handler may run off the UI thread, so the label is updated through
                    // Invoke in that case.
                    if (statusLabel.InvokeRequired)
                    {
                        statusLabel.Invoke(new MethodInvoker(delegate ()
                        {
                            statusLabel.Text = "Task terminated.";
                        }));
                    }
                    else
                    {
                        statusLabel.Text = "Task terminated.";
                    }

                    action = "Task terminated";
                    // The log path is pointed at logFolder before each write so the entry lands in
                    // this task's own log folder.
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Cancelled");
                }
                else
                {
                    if (statusLabel.InvokeRequired)
                    {
                        statusLabel.Invoke(new MethodInvoker(delegate ()
                        {
                            statusLabel.Text = "Task Complete...";
                        }));
                    }
                    else
                    {
                        statusLabel.Text = "Task Complete...";
                    }

                    action = "Task Complete";
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Completed");
                }

                // endTime must be set before WriteTaskHistory, which reads it along with
                // startTime. The invariant culture keeps the format the same on any regional
                // setting.
                endTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                WriteTaskHistory(action);

                // Cleared so a later run does not start out marked as cancelled.
                taskCancelled = false;
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate () { this.Close(); });
                }
                else
                {
                    this.Close();
                }

                // A worker that ended with an exception is still recorded as "Task Complete" in
                // history; e.Error only suppresses this message box.
                if (action == "Task Complete" && e.Error == null)
                    MessageBox.Show("Task completed successfully.", "De-provision Users", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerForm", "bgWork_RunWorkerCompleted", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds Userreplacedeprovisiondetails from every ReplaceProperties element anywhere in
        /// the XML file at path. A record missing any of the expected child elements throws on
        /// Value, is logged and left out, while the other records are kept. If the file itself
        /// fails to load, the exception occurs before the list is replaced, so the previous list
        /// remains.
        /// </summary>
        private void LoadReplaceDetails(string path)
        {
            try
            {
                IEnumerable<XElement> records = XDocument.Load(path).Descendants("ReplaceProperties");
                Userreplacedeprovisiondetails = new List<UserReplaceDeprovsionDetails>();
                foreach (XElement result in records)
                {
                    try
                    {
                        UserReplaceDeprovsionDetails replaceDetails = new UserReplaceDeprovsionDetails();
                        replaceDetails.SelectedUserName = result.Element("SelectedUserName").Value;
                        replaceDetails.FirstName = result.Element("ReplaceFirstName").Value;
                        replaceDetails.LastName = result.Element("ReplaceLastName").Value;
                        replaceDetails.DisplayName = result.Element("ReplaceDisplayName").Value;
                        replaceDetails.UserName = result.Element("ReplaceUserName").Value;
                        replaceDetails.JobTitle = result.Element("ReplaceJobTitle").Value;
                        replaceDetails.Department = result.Element("ReplaceDepartment").Value;
                        replaceDetails.Office = result.Element("ReplaceOffice").Value;
                        replaceDetails.OfficePhone = result.Element("ReplaceOfficePhone").Value;
                        replaceDetails.MobilePhone = result.Element("ReplaceMobilePhone").Value;
                        replaceDetails.FaxNumber = result.Element("ReplaceFaxNumber").Value;
                        replaceDetails.StreetAddress = result.Element("ReplaceStreetAddress").Value;
                        replaceDetails.City = result.Element("ReplaceCity").Value;
                        replaceDetails.State = result.Element("ReplaceStateorProvince").Value;
                        replaceDetails.ZipCode = result.Element("ReplaceZIPorPostal").Value;
                        replaceDetails.Country = result.Element("ReplaceCountryorRegion").Value;

                        Userreplacedeprovisiondetails.Add(replaceDetails);


                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetReplaceTaskDetails", ex.Message);
            }
        }

        /// <summary>
        /// Writes a one-row table of task name, start time, end time and result as TaskHistory.xml
        /// under "Task History\De-provision Users\&lt;task name&gt;\&lt;logTimestamp&gt;". The root
        /// folder is the common documents folder when no settings.xml exists in the config folder;
        /// otherwise one copy is written under the Location of each AppdataFolder element that
        /// settings.xml contains.
        /// </summary>
        private void WriteTaskHistory(string taskResult)
        {
            try
            {
                DataTable dtHistory = new DataTable("TaskHistory");
                DataRow dr = dtHistory.NewRow();
                dtHistory.Columns.Add("TaskName");
                dtHistory.Columns.Add("StartTime");
                dtHistory.Columns.Add("EndTime");
                dtHistory.Columns.Add("TaskResult");

                dr["TaskName"] = _TaskName;
                dr["StartTime"] = startTime;
                dr["EndTime"] = endTime;
                dr["TaskResult"] = taskResult;

                dtHistory.Rows.Add(dr);
                dtHistory.AcceptChanges();

                // The config folder is a fixed chain of subfolders under the common application
                // data folder and is created if absent.
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configFolder))
                {


                    Directory.CreateDirectory(configFolder);

                }
                string settingsFile = string.Format("{0}\\settings.xml", configFolder);
                if (!File.Exists(settingsFile))
                {


                    // For example, a task named Weekly with logTimestamp T1 is written to "<common
                    // documents>\...\Task History\De-provision Users\Weekly\T1\TaskHistory.xml".
                    dtHistory.WriteXml(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Pelvera Office 365 Management Suite" + "\\Task History" + "\\De-provision Users" + "\\" + _TaskName + "\\" + logTimestamp + "\\" + "TaskHistory.xml");

                }
                else
                {
                    IEnumerable<XElement> records = XDocument.Load(settingsFile).Descendants("AppdataFolder");
                    foreach (XElement result in records)
                    {
                        try
                        {
                            // A failure writing to one location is logged and the remaining
                            // AppdataFolder locations are still tried.
                            dtHistory.WriteXml(result.Element("Location").Value + "\\Task History" + "\\De-provision Users" + "\\" + _TaskName + "\\" + logTimestamp + "\\" + "TaskHistory.xml");

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerForm", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerForm", "WriteTaskSettings", ex.Message);
            }

        }
        /// <summary>
        /// Timer tick handler that shows the stopwatch time as days.hours:minutes:seconds, each
        /// part with two digits. For example, 1 day, 2 hours, 3 minutes and 4 seconds shows as
        /// "01.02:03:04". Once the stopwatch stops, the label keeps its last value, and if
        /// formatting fails the label is cleared and the error is logged.
        /// </summary>
        private void UpdateElapsedTime(object sender, System.EventArgs e)
        {
            try
            {
                if (stopwatch.IsRunning)
                {
                    // get the elapsed time as a TimeSpan value
                    TimeSpan ts = stopwatch.Elapsed;

                    // format and display the TimeSpan value 
                    ElapsedLabel.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);

                }
            }
            catch (Exception ex)
            {
                ElapsedLabel.Text = string.Empty;
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "ElapsedTimer_Tick", ex.Message);
            }
        }
    }
}
