/*
 * Lists the accounts that hold explicit rights over a distribution group, and reads a mailbox's
 * Sent Items subfolders through EWS into a report table. GetNonOwnerPermissions uses
 * ConnecttoServerPS twice: once to get the group, then once to get its recipient permissions. It
 * then resolves each trustee and each send-on-behalf delegate with more cmdlets on the same
 * runspace. Runspaces depend on shared settings in MailSuite.Support.Valuestore. Without MFA, each
 * method opens its own runspace and closes it when done; with MFA, all of them share one cached
 * runspace that stays open. ConnectExchService binds a mailbox's Sent Items folder, and
 * SubFolderSentItems takes such a folder and pages through the matching items of its subfolders
 * into the caller's DataTable.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DistributionGrpActivity.xaml
    /// </summary>
    public partial class DistributionGrpActivity : UserControl
    {
        /// <summary>
        /// Returns the accounts with explicit rights over the group named ObjectName, with no two
        /// entries sharing an SmtpAddress. Rights come from non-inherited Get-RecipientPermission
        /// entries and from GrantSendOnBehalfTo. An entry whose display name equals ObjectName is
        /// dropped. Any exception is logged, and the list built so far is returned, possibly empty.
        /// </summary>
        private List<NonOwnerPermissionsCollection> GetNonOwnerPermissions(string ObjectName, string EMailAddress, string UserName, string Password)
        {
            Runspace runspace = null;
            List<NonOwnerPermissionsCollection> collnonOwner = new List<NonOwnerPermissionsCollection>();
            try
            {
                WSManConnectionInfo connectionInfo = null;
                // The non-MFA path opens a new runspace on every call. The MFA path reuses one
                // cached runspace and replaces it with a new connection if it is closed.
                if (MailSuite.Support.Valuestore.UseMFA == false)
                {
                    string userName = MailSuite.Support.Valuestore.UserName;
                    string password = MailSuite.Support.Valuestore.Password;
                    string url = MailSuite.Support.Valuestore.Url;
                    // OpenRunspace hands the runspace back through its out parameter; the state
                    // check below opens it when it comes back closed.
                    MailSuite.Support.Common.OpenRunspace(userName, password, url, out runspace, connectionInfo, MailSuite.Support.Valuestore.WindowId);
                    if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        runspace.Open();
                    }
                }
                else
                {
                    string exception = string.Empty;
                    if (MailSuite.Support.Valuestore.RegularRunspace == null)
                    {
                        // Storing the new runspace in RegularRunspace lets later calls here and in
                        // ConnecttoServerPS reuse the same session.
                        MailSuite.Support.Common.ConnectToMFA(ref exception, out runspace, MailSuite.Support.Valuestore.WindowId);
                        MailSuite.Support.Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = MailSuite.Support.Valuestore.RegularRunspace;
                        // Only the Closed state triggers a reconnect; a cached runspace in any
                        // other state is used as it is.
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref exception, out runspace, MailSuite.Support.Valuestore.WindowId);
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }
                    }
                }

                // ConnecttoServerPS replaces the runspace passed in: it opens its own without MFA,
                // or takes the cached one with MFA. CmdNo 1 with ForAllRecipients false runs
                // Get-DistributionGroup for ObjectName, so this loop covers the groups that match
                // that identity.
                foreach (PSObject objPermissions in ConnecttoServerPS(UserName, Password, 1, ObjectName, runspace))
                {
                    // The group object's string form becomes the identity for
                    // Get-RecipientPermission (CmdNo 2), and ForAllRecipients has no effect there.
                    // A null or empty result skips straight to the send-on-behalf part for this
                    // group.
                    Collection<PSObject> collPermissions = ConnecttoServerPS(UserName, Password, 2, objPermissions.ToString(), runspace, true);
                    if (collPermissions != null && collPermissions.Count > 0)
                    {
                        foreach (PSObject objPSPermissions in collPermissions)
                        {
                            string isInherited = objPSPermissions.Properties["IsInherited"].Value.ToString();
                            string trustee = objPSPermissions.Properties["Trustee"].Value.ToString();
                            // Only explicit entries count: IsInherited is compared as text with
                            // "False", ignoring case, and the SELF trustee is left out.
                            if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if(!string.Equals("NT AUTHORITY\\SELF", trustee, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Coll starts empty, so if Get-User throws, the catch leaves
                                    // it empty and this trustee adds nothing.
                                    Collection<PSObject> Coll = new Collection<PSObject>();
                                    string type = "USER";
                                    Pipeline pipeline = null;
                                    Command myCommand = new Command("Get-User");
                                    myCommand.Parameters.Add("Identity", trustee);
                                    pipeline = runspace.CreatePipeline();
                                    pipeline.Commands.Add(myCommand);
                                    try
                                    {
                                        Coll = pipeline.Invoke();
                                        // An empty Get-User result sends the trustee to
                                        // Get-DistributionGroupMember, so a group trustee is
                                        // expanded into its members; type records which lookup
                                        // filled Coll.
                                        if (Coll.Count == 0)
                                        {
                                            type = "GROUP";
                                            Command checkcmd = new Command("Get-DistributionGroupMember");
                                            checkcmd.Parameters.Add("Identity", trustee);
                                            Pipeline pipeline1 = runspace.CreatePipeline();
                                            pipeline1.Commands.Add(checkcmd);
                                            Coll = pipeline1.Invoke();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendAs", ex.Message);
                                    }

                                    if (Coll.Count > 0)
                                    {
                                        foreach (PSObject obj in Coll)
                                        {
                                            string name = obj.Properties["DisplayName"].Value.ToString();
                                            // Comparing each display name with the group's own
                                            // name, ignoring case, keeps the group itself out of
                                            // the list.
                                            if (!string.Equals(ObjectName, name, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                NonOwnerPermissionsCollection nonColl = new NonOwnerPermissionsCollection();
                                                nonColl.DisplayName = obj.Properties["DisplayName"].Value.ToString();
                                                // A user is keyed by the raw Trustee string of the
                                                // permission entry, and a group member by its own
                                                // PrimarySmtpAddress.
                                                if (type.ToLower() == "user")
                                                {
                                                    nonColl.SmtpAddress = objPSPermissions.Properties["Trustee"].Value.ToString();
                                                }
                                                else
                                                {
                                                    nonColl.SmtpAddress = obj.Properties["PrimarySmtpAddress"].Value.ToString();
                                                }
                                                // A new entry is checked by exact, case-sensitive
                                                // SmtpAddress against everything added so far,
                                                // including send-on-behalf entries, and the first
                                                // one added wins.
                                                if (collnonOwner.Cast<NonOwnerPermissionsCollection>().Where(colltoAdd => colltoAdd.SmtpAddress == nonColl.SmtpAddress).ToList().Count == 0)
                                                {
                                                    collnonOwner.Add(nonColl);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #region Non Owner - Send on Behalf
                    // The string form is used only to test for an empty value, and as the single
                    // lookup name when the value is not a collection.
                    string onBehalf = objPermissions.Properties["GrantSendOnBehalfTo"].Value.ToString();
                    if (!string.IsNullOrEmpty(onBehalf))
                    {
                        // Each value of the multi-valued property is looked up on its own, so a
                        // display name that contains a space stays whole. A value that is not a
                        // collection is looked up as a whole.
                        object behalfValue = objPermissions.Properties["GrantSendOnBehalfTo"].Value;
                        // A PowerShell-wrapped value is unwrapped to its base object. A string is
                        // excluded because it is itself enumerable and would otherwise be split
                        // into single characters.
                        object behalfBase = behalfValue is PSObject behalfObject ? behalfObject.BaseObject : behalfValue;
                        System.Collections.IEnumerable behalfValues = behalfBase is string ? null : behalfBase as System.Collections.IEnumerable;
                        // Null and blank entries are dropped. For example, a collection holding
                        // "Ann Lee" and "Sales" gives two lookups, while a plain string gives one
                        // lookup of the whole text.
                        string[] obehalf = behalfValues != null ? behalfValues.Cast<object>().Where(v => v != null && !string.IsNullOrWhiteSpace(v.ToString())).Select(v => v.ToString()).ToArray() : new string[] { onBehalf };
                        foreach (string text in obehalf)
                        {
                            Collection<PSObject> Coll = new Collection<PSObject>();
                            string type = "USER";
                            Pipeline pipeline = null;
                            Command myCommand = new Command("Get-User");
                            myCommand.Parameters.Add("Identity", text);
                            pipeline = runspace.CreatePipeline();
                            pipeline.Commands.Add(myCommand);
                            try
                            {
                                Coll = pipeline.Invoke();
                                // Unlike the permission branch, an identity that Get-User doesn't
                                // find is resolved here as the group itself with
                                // Get-DistributionGroup, not expanded into members. A group
                                // delegate therefore yields one entry carrying the group's
                                // PrimarySmtpAddress.
                                if (Coll.Count == 0)
                                {
                                    type = "GROUP";
                                    Command checkcmd = new Command("Get-DistributionGroup");
                                    checkcmd.Parameters.Add("Identity", text);
                                    Pipeline pipeline1 = runspace.CreatePipeline();
                                    pipeline1.Commands.Add(checkcmd);
                                    Coll = pipeline1.Invoke();
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendOnBehalf", ex.Message);
                            }

                            if (Coll.Count > 0)
                            {
                                foreach (PSObject obj in Coll)
                                {
                                    string name = obj.Properties["DisplayName"].Value.ToString();
                                    if (!string.Equals(ObjectName, name, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        NonOwnerPermissionsCollection nonColl = new NonOwnerPermissionsCollection();
                                        nonColl.DisplayName = obj.Properties["DisplayName"].Value.ToString();
                                        if(type.ToLower()=="user")
                                        {
                                            // Users are keyed here by UserPrincipalName, while the
                                            // permission branch uses the trustee string. If those
                                            // strings differ, the same person can be added once
                                            // from each branch.
                                            nonColl.SmtpAddress = obj.Properties["UserPrincipalName"].Value.ToString();
                                        }
                                        else
                                        {
                                            nonColl.SmtpAddress = obj.Properties["PrimarySmtpAddress"].Value.ToString();
                                        }
                                        
                                        if (collnonOwner.Cast<NonOwnerPermissionsCollection>().Where(colltoAdd => colltoAdd.SmtpAddress == nonColl.SmtpAddress).ToList().Count == 0)
                                        {
                                            collnonOwner.Add(nonColl);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetNonOwnerPermissions", ex.Message);
            }
            finally
            {
                try
                {
                    // Only a runspace opened at the top without MFA is closed; the cached MFA
                    // runspace stays open for later calls. Errors while closing are logged, not
                    // thrown, so the list is still returned.
                    if (MailSuite.Support.Valuestore.UseMFA == false)
                    {
                        runspace.Close();
                        runspace.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetNonOwnerPermissions", ex.Message);
                }
            }
            return collnonOwner;
        }
        /// <summary>
        /// Runs one Exchange cmdlet chosen by CmdNo and returns its output, or null when it fails.
        /// CmdNo 1 is Get-DistributionGroup, for ObjectName or, with ForAllRecipients, for all
        /// groups. CmdNo 2 is Get-RecipientPermission for ObjectName. With -ErrorAction Stop, a
        /// cmdlet error throws, so it is logged and the method returns null instead of output.
        /// </summary>
        public Collection<PSObject> ConnecttoServerPS(string UserName, string Password, int CmdNo, string ObjectName, Runspace runspace, bool ForAllRecipients = false, short Report = 0, string ReportTypeValue = "", DateTime? Startdate = null, DateTime? Enddate = null)
        {
            Collection<PSObject> results = null;
            Pipeline pipeline = null;
            Command myCommand = null;
            bool openedHere = false;
            try
            {
                // A CmdNo other than 1 or 2 leaves myCommand null, so adding -ErrorAction throws;
                // the outer catch logs it and null is returned.
                if (CmdNo == 1)
                {
                    if (ForAllRecipients == false)
                    {
                        myCommand = new Command("Get-DistributionGroup");
                        myCommand.Parameters.Add("-Identity", ObjectName);
                        myCommand.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else
                    {
                        myCommand = new Command("Get-DistributionGroup");
                        myCommand.Parameters.Add("-ResultSize", "unlimited");
                    }
                }
                else if (CmdNo == 2)
                {
                    myCommand = new Command("Get-RecipientPermission");
                    myCommand.Parameters.Add("-Identity", ObjectName);
                }
                myCommand.Parameters.Add("-ErrorAction", "Stop");

                // The runspace argument is overwritten in both branches, so the caller's runspace
                // is never used. Because it is not passed by ref, the caller's variable is left
                // unchanged.
                WSManConnectionInfo connectionInfo = null;
                if (MailSuite.Support.Valuestore.UseMFA == false)
                {
                    string userName = MailSuite.Support.Valuestore.UserName;
                    string password = MailSuite.Support.Valuestore.Password;
                    string url = MailSuite.Support.Valuestore.Url;
                    MailSuite.Support.Common.OpenRunspace(userName, password, url, out runspace, connectionInfo, MailSuite.Support.Valuestore.WindowId);
                    // openedHere marks a runspace that this call must close. It stays false on the
                    // MFA path, so the shared cached runspace is never closed here.
                    openedHere = true;
                    if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        runspace.Open();
                    }
                }
                else
                {
                    string exception = string.Empty;
                    if (MailSuite.Support.Valuestore.RegularRunspace == null)
                    {
                        MailSuite.Support.Common.ConnectToMFA(ref exception, out runspace, MailSuite.Support.Valuestore.WindowId);
                        MailSuite.Support.Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = MailSuite.Support.Valuestore.RegularRunspace;
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref exception, out runspace, MailSuite.Support.Valuestore.WindowId);
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }
                    }
                }

                pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(myCommand);
                try
                {
                    // A failure inside Invoke is logged here and leaves results null.
                    results = pipeline.Invoke();
                }
                catch (System.Management.Automation.RemoteException rex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS-RemoteException", rex.Message);
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS", ex.Message);
            }
            finally
            {
                try
                {
                    if (openedHere && runspace != null)
                    {
                        runspace.Close();
                        runspace.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS", ex.Message);
                }
            }
            return results;
        }

        #region EWS
        /// <summary>
        /// Returns ObjectMail's Sent Items folder, bound with first-class properties plus
        /// PR_FOLDER_PATH, or null. Without MFA it signs in with UserName and Password; with MFA it
        /// uses an OAuth access token. Any exception is logged and gives null. Folder.Bind runs
        /// synchronously, so getting the token is the only awaited step.
        /// </summary>
        public async Task<Folder> ConnectExchService(string UserName, string Password, string ObjectMail, short foldertype)
        {
            Folder myFolder = null;
            try
            {
                ExchangeService service = new ExchangeService();
                // The callback is set on ServicePointManager, so it governs certificate checks for
                // every later HTTPS request in the process, not only this service.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);

                if (MailSuite.Support.Valuestore.UseMFA == false)
                {
                    service.Credentials = new WebCredentials(UserName, Password);
                }
                else
                {
                    string accessToken = string.Empty;
                    accessToken = await MailSuite.Support.Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                    // With no token, the problem is logged and setup goes on without credentials;
                    // any failure that follows is caught below, and null is returned.
                    if (accessToken != null && accessToken != string.Empty)
                    {
                        service.Credentials = new OAuthCredentials(accessToken);
                    }
                    else
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectExchService", "EWS");
                    }
                }
                service.WebProxy = setProxy();
                service.TraceEnabled = true;
                service.TraceFlags = TraceFlags.All;
                // SCP lookup is turned off and the Url is fixed, so no Autodiscover step takes
                // place.
                service.EnableScpLookup = false;
                service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                // CheckImpersonation receives the service before any ImpersonatedUserId is set on
                // it.
                bool ImpersonationStatus = CheckImpersonation(service, ObjectMail);
                if (ImpersonationStatus == true)
                {
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, ObjectMail);
                    try
                    {
                        // Removing the header before adding it keeps a single X-AnchorMailbox
                        // header. The empty catch ignores header errors, so binding still goes
                        // ahead.
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", ObjectMail);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    // Without impersonation, Sent Items could be bound only for the account whose
                    // credentials were supplied, so another mailbox gets no folder.
                    service.ImpersonatedUserId = null;
                    if (!string.Equals(ObjectMail, UserName, StringComparison.OrdinalIgnoreCase))
                        return null;
                }
                // The same definition is built again in SubFolderSentItems to read each
                // subfolder's path.
                ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                PropertySet PS_FOLDER_PATH = new PropertySet(BasePropertySet.FirstClassProperties);
                PS_FOLDER_PATH.Add(PR_FOLDER_PATH);
                myFolder = Folder.Bind(service, WellKnownFolderName.SentItems, PS_FOLDER_PATH);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectExchService", ex.Message);
            }
            return myFolder;
        }
        /// <summary>
        /// Adds a row to grdTable for each item matching srchFilter in the folders below myFolder,
        /// not in myFolder itself, keeping only rows that StoreValue accepts. strFrom,
        /// strGroupName, SessionId and TimesNow are copied into every row as given. Errors are
        /// logged, not thrown, and rows added before an error stay in the table.
        /// </summary>
        private void SubFolderSentItems(Folder myFolder, ref DataTable grdTable, SearchFilter srchFilter, string strFrom, string strGroupName, int SessionId, object TimesNow)
        {
            try
            {
                // BeginInvoke queues the status message on the UI thread and returns at once, so
                // the enumeration does not wait for the UI.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    objStatusUpdater.OnProcessStatusUpdate("Processing subfolders of " + strFrom + " from " + strGroupName);
                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderSentItems", ex.Message);
            }
            try
            {
                ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                int offset = 0;

                // Each page holds at most 1000 matching items; the offset is advanced page by
                // page until a folder has no more.
                ItemView messageView = new ItemView(1000, offset);
                PropertySet PS_FOLDER_PATH = new PropertySet(BasePropertySet.FirstClassProperties);
                PS_FOLDER_PATH.Add(PR_FOLDER_PATH);
                messageView.PropertySet = PS_FOLDER_PATH;
                // FindFolders is called once, without paging, so at most 1000 subfolders from the
                // deep search are processed.
                FolderView SubFolders = new FolderView(1000);
                SubFolders.Traversal = FolderTraversal.Deep;
                PropertySet PS_FOLDER_PATH1 = new PropertySet(BasePropertySet.FirstClassProperties);
                PS_FOLDER_PATH1.Add(PR_FOLDER_PATH);
                SubFolders.PropertySet = PS_FOLDER_PATH1;
                foreach (Folder f in myFolder.FindFolders(SubFolders))
                {
                    // The shared view's offset is reset for each folder so that paging starts at
                    // that folder's first item.
                    messageView.Offset = 0;
                    FindItemsResults<Item> newItems;
                    do
                    {
                    newItems = f.FindItems(srchFilter, messageView);
                    foreach (Microsoft.Exchange.WebServices.Data.Item item in newItems)
                    {
                        object objFolderPath = null;
                        DataRow rw1 = grdTable.NewRow();
                        // If a result is not an EmailMessage, emailMessage is null and the next property
                        // read throws. The outer catch then logs it and stops the whole
                        // enumeration, so later folders are skipped.
                        EmailMessage emailMessage = item as EmailMessage;
                        rw1["Group Name"] = strGroupName;
                        rw1["Folder Name"] = f.DisplayName;
                        if (f.TryGetProperty(PR_FOLDER_PATH, out objFolderPath))
                        {
                            rw1["Folder Path"] = objFolderPath;
                        }
                        else
                        {
                            rw1["Folder Path"] = "";
                        }
                        rw1["From"] = strFrom;
                        rw1["To"] = emailMessage.DisplayTo;
                        try
                        {
                            // Each single quote is doubled, so Bob's plan becomes Bob''s plan. If
                            // Subject is null, this throws; the empty catch leaves the column at
                            // its default, and the row is still built.
                            rw1["Subject"] = emailMessage.Subject.Replace("'", "''");
                        }
                        catch (Exception)
                        { }
                        // Bytes become kilobytes rounded to two decimals: 2560 bytes gives 2.5,
                        // and 1000 bytes gives 0.98.
                        rw1["Size(KB)"] = Math.Round(emailMessage.Size / 1024.0, 2);
                        rw1["HasAttachments"] = emailMessage.HasAttachments.ToString();
                        // Dates are converted to local time and stored as text in the current
                        // culture's default format.
                        rw1["Received Date"] = emailMessage.DateTimeReceived.ToLocalTime().ToString();
                        rw1["Sent Date"] = emailMessage.DateTimeSent.ToLocalTime().ToString();
                        rw1["Last Modified Date"] = emailMessage.LastModifiedTime.ToLocalTime().ToString();
                        rw1["Last Modified By"] = emailMessage.LastModifiedName;
                        rw1["SessionID"] = SessionId;
                        rw1["Refreshed On"] = TimesNow;

                        // StoreValue decides from the received date whether the row is kept; a row
                        // it rejects is built but never added.
                        if (StoreValue(emailMessage.DateTimeReceived) == true)
                        {
                            grdTable.Rows.Add(rw1);
                        }
                    }
                    // The offset moves by the number of items returned. For example, 2300 matches
                    // give pages at 0, 1000 and 2000, and the last page holds 300 with
                    // MoreAvailable false.
                    messageView.Offset += newItems.Items.Count;
                    } while (newItems.MoreAvailable);
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration", ex.Message);

            }
        }
        #endregion
    }
}
