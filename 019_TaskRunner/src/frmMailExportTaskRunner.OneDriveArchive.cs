/*
 * Exports OneDrive document content from SharePoint Online into a local folder tree.
 * ExportArchiveOneDriveContentAsync works out an admin URL and a credential, copies the selected
 * recipients into the shared Valuestore.RecipientCollection and prepares the export folder. It
 * then either looks up each recipient's personal site through an admin context or opens one
 * configured site URL. For each site it opens a client context, loads the web and hands it to
 * ExportOneDriveAsync. That method keeps only the pipe-separated entries in
 * selectedOneDriveDocuments that belong to that owner and passes the matching list and folder
 * names to ProcessOneDriveListCollection, for the root web and each subsite. Errors are logged and
 * swallowed per line, user, subsite and method, so neither method throws to its caller.
 */
using System;
using System.Web;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections.Generic;  
using System.Windows.Forms;
using System.Globalization;
using Pelvera.Office.Application.Logging;
using System.Net;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using ExchangeMailExtractor;
using Microsoft.SharePoint.Client;
using System.Security;
using MailExport;
using SPOnlineReporter;
using Microsoft.VisualBasic;
namespace TaskRunner
{
      public partial class frmMailExportTaskRunner : Form
    {
        /// <summary>
        /// Exports selected target user onedrive providing location
        /// </summary>
        /// <returns></returns>
        async Task ExportArchiveOneDriveContentAsync()
        {
            // Declared outside the try and reassigned for each user or for the single configured
            // site, so it always refers to the most recently opened personal-site context.
            ClientContext clientContext = null;
            try
            {
                string adminUrl = string.Empty;
                if (String.IsNullOrEmpty(exportDetails.RunAs))
                {
                    
                    string[] userNameParts = exportDetails.OnlineUserName.Split('@');
                    string userDomain = userNameParts[1].ToString();
                    string[] domainLabels = userDomain.Split('.');
                    string tenantName = domainLabels[0].ToString();
                    adminUrl = string.Format("https://{0}-admin.sharepoint.com", tenantName);
                }
                else
                {
                    // When RunAs is set, it is taken as the admin URL exactly as given.
                    adminUrl = exportDetails.RunAs;
                }
                // A saved profile for the sign-in name replaces the onlineCredential field.
                // Without one, whatever credential the field already holds is used by every later
                // connection.
                if (MailSuite.Support.ProfileManagerBase.IsProfileExist(exportDetails.OnlineUserName))
                {
                    onlineCredential = (NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(exportDetails.OnlineUserName);
                }
                // The password is copied character by character into a SecureString and the plain
                // local is cleared. Later connections still pass onlineCredential.Password
                // directly to GetClientContext.
                var securePassword = new SecureString();
                string plainPassword = onlineCredential.Password;
                for (int charIndex = 0; charIndex < plainPassword.Length; charIndex++)
                {
                    char currentChar = plainPassword[charIndex];
                    securePassword.AppendChar(currentChar);
                }
                plainPassword = null;
                // The task user name and the credential user name are both logged, since a saved
                // profile can make them differ.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync Admin Url - ", adminUrl);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : TaskDetails Username - ", exportDetails.OnlineUserName);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Credential Username - ", onlineCredential.UserName);
                if (SelectedFolderCollection.Count > 0)
                {
                    int selectedCount = 0;
                    // A fresh dictionary replaces any earlier RecipientCollection. It is keyed by
                    // the lowercased SMTP address, and each value holds display name, SMTP
                    // address, distinguished name, alias and identity in that order.
                    MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                    foreach (RecipientDetails recipient2 in SelectedFolderCollection)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Recipient Selected User - ", new object[] { recipient2.smtpAddress.ToString(), recipient2.displayName.ToString() });
                        // A limit of zero means no limit: the counter stays at 0, and 0 <= 0
                        // admits every recipient. With a limit of 3 and five selected recipients,
                        // the counter reaches 1 through 5 and only the first three are added; the
                        // rest are logged but skipped.
                        if (MailSuite.Support.Valuestore.ExportMailBoxLimit != 0)
                        {
                            selectedCount++;
                        }
                        if (selectedCount <= MailSuite.Support.Valuestore.ExportMailBoxLimit)
                        {
                            // Dictionary.Add throws on a repeated key. Two selected recipients
                            // whose addresses match after lowercasing therefore stop the whole
                            // export in the outer catch.
                            MailSuite.Support.Valuestore.RecipientCollection.Add(recipient2.smtpAddress.ToLower(), new string[5] { recipient2.displayName, recipient2.smtpAddress, recipient2.distinguishedname, recipient2.alias, recipient2.identity });
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Valuestore Selected User - ", new object[] { recipient2.smtpAddress.ToString(), recipient2.displayName.ToString() });
                        }
                    }
                }
                else
                {
                    MailSuite.Support.Valuestore.RecipientCollection = null;
                }
                var exportLocation = exportDetails.ExportLocation;
                // Trailing backslashes are trimmed so the joined paths below never get a doubled
                // separator; D:\Exports\ becomes D:\Exports.
                exportLocation = exportLocation.TrimEnd('\\');
                var exportFolder = String.Empty;
                if (exportDetails.CreateTimeStampFolder)
                {
                    // The folder name uses invariant culture and dots between time parts. It is
                    // formatted the same under any locale and contains no ':', which Windows does
                    // not allow in folder names.
                    exportFolder = string.Format("{0}\\{1}", exportLocation, DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.InvariantCulture));
                }
                else
                {
                    exportFolder = exportLocation;
                }
                CreateExportDirectory(exportFolder);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Timestampfolder created - ", exportFolder);
                // There are two modes. Without ODSpecificUser, each collected recipient's personal
                // site is resolved through the admin site. With it, only the single URL in
                // ODSpecificURL is exported.
                if (!exportDetails.ODSpecificUser)
                {
                    // The admin context stays open for the whole loop and is disposed after the
                    // last user. It serves only to look up personal site URLs.
                    using (ClientContext adminContext = await MailSuite.Support.Common.GetClientContext(authenticationType, adminUrl, onlineCredential.UserName, onlineCredential.Password, 5))
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Admin URL Client context - ", "Executed");
                        foreach (KeyValuePair<string, string[]> currentEntry in MailSuite.Support.Valuestore.RecipientCollection)
                        {
                            // The per-user try keeps one failing recipient from stopping the
                            // others: the error is logged and the loop continues.
                            try
                            {
                                string userEmail = currentEntry.Key.ToString();
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : User Email Address - ", userEmail);
                                string personalUrl = string.Empty;
                                if (!exportDetails.ODSpecificUser)
                                {
                                    personalUrl = GetPersonalSiteUrl(adminContext, userEmail, "");
                                }
                                else
                                {
                                    personalUrl = exportDetails.ODSpecificURL;
                                }
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : User Personal URL - ", personalUrl);
                                // An empty result or a URL containing person.aspx is skipped
                                // without an error entry, so that user gets no export folder.
                                if (!String.IsNullOrEmpty(personalUrl) && !personalUrl.ToLower().Contains("person.aspx"))
                                {
                                    // Each user gets a new context bound to their personal site,
                                    // because the admin context is bound to the admin URL.
                                    clientContext = await MailSuite.Support.Common.GetClientContext(authenticationType, personalUrl, onlineCredential.UserName, onlineCredential.Password, 5);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Personal URL Client context - ", "Executed");
                                    // EnsureUser resolves the signing account on the personal
                                    // site, and the query runs through the retry helper.
                                    // Authentication or permission problems on this site surface
                                    // here, before any download starts.
                                    User ensuredUser = clientContext.Web.EnsureUser(onlineCredential.UserName);
                                    clientContext.Load(ensuredUser);
                                    MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(clientContext, 5, 500, "TaskRunner-ExportArchive");
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Ensure User context - ", "Executed");
                                    Web userWeb = clientContext.Web;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : User context Web - ", "Executed");
                                    LoadWebContext(clientContext, userWeb);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Execute Client context - ", "Executed");
                                    // The lowercased email becomes both the user folder name and
                                    // the filter key. Entries in selectedOneDriveDocuments must
                                    // start with that email for this user's files to be exported.
                                    await ExportOneDriveAsync(clientContext, userWeb, userEmail, exportFolder);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : UserEmailAddress Export - ", userEmail + "Export completed");
                                }
                            }
                            catch (Exception userExportException)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync", userExportException.Message);
                            }
                        }
                    }
                }
                else
                {
                    var personalSiteUrlTemp = exportDetails.ODSpecificURL;
                    // In single-site mode the site's title, not an email, becomes the folder name
                    // and filter key. Entries in selectedOneDriveDocuments must therefore start
                    // with that title.
                    var personalSiteTitle = string.Empty;
                    if (!string.IsNullOrEmpty(personalSiteUrlTemp) && !personalSiteUrlTemp.ToLower().Contains("person.aspx"))
                    {
                        clientContext = await MailSuite.Support.Common.GetClientContext(authenticationType, personalSiteUrlTemp, onlineCredential.UserName, onlineCredential.Password, 5);
                        personalSiteTitle = clientContext.Web.Title;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Personal URL Client context - ", "Executed");
                        Web personalWeb = clientContext.Web;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : User context Web - ", "Executed");
                        LoadWebContext(clientContext, personalWeb);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : Execute Client context - ", "Executed");
                        await ExportOneDriveAsync(clientContext, personalWeb, personalSiteTitle, exportFolder);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportArchiveOneDriveContentAsync : UserEmailAddress Export - ", personalSiteTitle + "Export completed");
                    }
                }
            }
            catch (Exception outerException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedUsersPersonalSiteUrl", outerException.Message);
            }
        }
        /// <summary>
        /// Exports Onedrive selected folders into local location
        /// </summary>
        /// <param name="context"></param>
        /// <param name="siteweb"></param>
        /// <param name="UserDisplayName"></param>
        /// <param name="FolderPathLocation"></param>
        /// <returns></returns>
        async Task ExportOneDriveAsync(ClientContext context, Web siteweb, string UserDisplayName, string FolderPathLocation)
        {
            try
            {
                // The user folder path ends in a backslash, and the subsite paths below rely on it
                // when appending the subsite title. For example, exportFolder\owner\ plus a
                // subsite titled Team gives exportFolder\owner\Team\.
                var userFolderPath = string.Format("{0}\\{1}\\", FolderPathLocation, UserDisplayName);
                CreateExportDirectory(userFolderPath);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - User Name Folder - ", userFolderPath);
                var filteredItems = new List<string>();
                // Each entry is expected as owner|list name|folder. An entry is kept only when its
                // first field equals this owner, ignoring case and surrounding spaces. A null
                // entry throws, is logged in the catch and is skipped.
                foreach (var currentLine in selectedOneDriveDocuments)
                {
                    try
                    {
                        string[] lineParts = currentLine.Trim().Split('|');
                        if (string.Equals(UserDisplayName, lineParts[0].Trim(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            filteredItems.Add(currentLine);
                        }
                    }
                    catch (Exception lineException)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - selectedDocuments", lineException.Message);
                    }
                }
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - selected Documents count - ", selectedOneDriveDocuments.Count.ToString());
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Filtered document count - ", filteredItems.Count.ToString());
                var filteredNames = new List<string>();
                var filteredFolders = new List<string>();
                // With no entries for this owner, only the empty user folder is created and
                // nothing is requested from the site.
                if (filteredItems.Count > 0)
                {
                    foreach (var currentDocument in filteredItems)
                    {
                        try
                        {
                            // For a kept entry " a | Shared Documents | Reports ", the name list
                            // receives Shared Documents and the folder list receives Reports. The
                            // two lists stay paired by position only while every kept entry has
                            // all three fields. A two-field entry adds its name and then throws
                            // before adding a folder.
                            string[] documentParts = currentDocument.Trim().Split('|');
                            filteredNames.Add(documentParts[1].Trim());
                            filteredFolders.Add(documentParts[2].Trim());
                        }
                        catch (Exception documentException)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - lstFilteredDocuments", documentException.Message);
                        }
                    }
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Filtered list collection count - ", filteredNames.Count.ToString());
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Filtered Folder collection count - ", filteredFolders.Count.ToString());
                    
                    // Hidden lists are left out. The same name and folder filters apply to the
                    // root web here and to each subsite below.
                    var visibleLists = context.Web.Lists.Where(list => list.Hidden == false);
                 await ProcessOneDriveListCollection(visibleLists, context, siteweb, UserDisplayName, userFolderPath, filteredNames, filteredFolders);
                    
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Parent Site Export - ", "Parent site exported");
                    //Subsites - My documents
                    if (context.Web.Webs.Count > 0)
                    {
                        var subsites = context.Web.Webs;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Subsite total Count - ", subsites.Count.ToString());
                        foreach (Web currentSubsite in subsites)
                        {
                            try
                            {
                                // Each subsite is loaded into the shared context before its Lists
                                // and Title are read. The returned context replaces the parameter
                                // for the calls that follow.
                                context = LoadWebContext(context, currentSubsite);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Subsite Execute Client context - ", "Executed");
                                var subsiteVisibleLists = currentSubsite.Lists.Where(list => list.Hidden == false);
                                // Subsite content goes one level below the user folder, in a
                                // folder named after the subsite title.
                                var subsiteFolderPath = string.Format("{0}{1}\\", userFolderPath, currentSubsite.Title.ToString());
                                CreateExportDirectory(subsiteFolderPath);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Subsite Folder Created - ", subsiteFolderPath);
                            await ProcessOneDriveListCollection(subsiteVisibleLists, context, currentSubsite, UserDisplayName, subsiteFolderPath, filteredNames, filteredFolders);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Subsite content - ", "Exported");
                            }
                            catch (Exception subsiteException)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollectionAsync - Subsite", subsiteException.Message);
                            }
                        }
                    }
                }

            }
            catch (Exception topLevelException)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopLevelSiteCollection", topLevelException.Message);
            }
        }

    }
}
