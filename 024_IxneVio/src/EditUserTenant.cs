/*
 * Pushes edited distribution group owners and members to Exchange Online through a remote
 * PowerShell runspace, reads the resulting values back, and stores them in the latest session rows
 * of a local database. It also has helpers that set a user's usage location through the Azure AD
 * Graph client. ApplyGroupOffice365 reads connection settings from an XML file and loads the
 * newest session of the managed-by user table so owner identities can be turned into display
 * names. It then groups the change rows of dtGrpDisplay by object ID and runs one cmdlet per
 * changed column. A database type code of 0, 1 or 2 picks OleDb, SQL Server or SQLite for every
 * query, and the one connection object from the settings is reused for the read and for all
 * updates. CheckforLocationSet relies on FindUser, which pages through the whole directory, and on
 * GetCountryCode, which turns an English country name into a two-letter ISO region code.
 */
namespace IxneVio
{
    using Microsoft.Azure.ActiveDirectory.GraphClient;
    using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
    using MigratePermission;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Remoting;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using SPOnlineReporter;
    using static Pelvera.Office.Application.Logging.ErrorLog;
    using Pelvera.Office.Application.UI;
    using Microsoft.Win32;
    using System.Security.Cryptography;
    using System.Web;

    /// <summary>
    /// Interaction logic for EditUserTenant.xaml
    /// </summary>
    public partial class EditUserTenant : UserControl
    {
        #region Update Distribution Group

        /// <summary>
        /// Takes no arguments and works from instance state: dtGrpDisplay must hold ObjID, Column
        /// Changed and After Change columns, grdUserTable maps ObjectID to Identity, and the
        /// credentials come from MailSuite.Support.Valuestore. Problems are written to the error
        /// log and summarized in strErrorMsg rather than thrown. The exception is the database read
        /// before the first try, which can still reach the caller.
        /// </summary>
        public void ApplyGroupOffice365()
        {
            // Changes read back from Exchange are written to the group table. The user table only
            // supplies Identity to Display Name pairs for the owner lookup further down.
            string strGroupTable = "EditBulkDistGroup_tbl";
            string strUserTable = "GetManagedByUser_tbl";
            DataTable dtMecontacts = new DataTable();

            string strsearch = string.Empty;

            string strTimeStamp = Convert.ToString(ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime"));

            DatabaseSettings hdc = new DatabaseSettings();

            string strLogFolder = getLogFOlder();
            // The settings file sits in a fixed subfolder of the log folder, giving a path of the
            // form logfolder\Pelvera Office 365 Management Suite Settings\ServerSettings.XML.
            string strXMLFilePath = string.Format("{0}\\{1}\\{2}.XML", strLogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string HyDBLoc = string.Empty;
            string HyUser = string.Empty;
            string HyPwd = string.Empty;
            short shAuthMode = 0;
            short shdatabasetype = 0;

            // The returned object is cast below according to shdatabasetype, so its runtime type
            // has to match that code or the cast throws InvalidCastException.
            object objSqlObject = hdc.GetSqlServerSettingsFromXML(strXMLFilePath, ref shAuthMode, ref HyDBLoc, ref HyUser, ref HyPwd, ref shdatabasetype, MailSuite.Support.Valuestore.TenantName);

            // If the type code is not 0, 1 or 2, no branch runs and dtMecontacts stays empty, so
            // no owner identity can be resolved to a display name later on.
            if (shdatabasetype == 0)
            {
                OleDbConnection sqlCon = (OleDbConnection)objSqlObject;
                // The subquery limits the result to rows carrying the largest MSession IndexID,
                // which is the most recent session snapshot. Fill opens and closes the connection
                // itself if it is closed.
                using (OleDbCommand cmd = new OleDbCommand(@"select * from " + strUserTable + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strUserTable + " ) ", sqlCon))
                    using (OleDbDataAdapter adp = new OleDbDataAdapter(cmd))
                        adp.Fill(dtMecontacts);
            }
            else if (shdatabasetype == 1)
            {
                SqlConnection sqlCon = (SqlConnection)objSqlObject;
                using (SqlCommand cmd = new SqlCommand(@"select * from " + strUserTable + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strUserTable + " ) ", sqlCon))
                    using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                        adp.Fill(dtMecontacts);
            }
            else if (shdatabasetype == 2)
            {
                SQLiteConnection sqlCon = (SQLiteConnection)objSqlObject;
                using (SQLiteCommand cmd = new SQLiteCommand(@"select * from " + strUserTable + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strUserTable + " ) ", sqlCon))
                    using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd))
                        adp.Fill(dtMecontacts);
            }


            try
            {
                // Builds ObjID -> (column name -> new value). For example, rows (G1, Owners,
                // "a,b") and (G1, Members, "c") give {G1: {Owners: "a,b", Members: "c"}}. Two rows
                // with the same ObjID and Column Changed make the inner ToDictionary throw, and
                // the outer catch then ends the whole run before any connection is opened.
                var grpData = dtGrpDisplay.AsEnumerable()
                                .GroupBy(row => row.Field<string>("ObjID"))
                                .ToDictionary(g => g.Key,
                                                g => g.ToDictionary(rNew => rNew.Field<string>("Column Changed"),
                                                                    rNew => rNew.Field<string>("After Change")));

                //Convert string to SecureString

                SecureString password = new SecureString();

                // PSCredential needs a SecureString, so the plain password is copied into one
                // character by character.
                char[] passwords = (MailSuite.Support.Valuestore.Password).ToCharArray();
                foreach (var c in passwords)
                    password.AppendChar(c);

                //// Create the connection object.
                PSCredential Credentials = new PSCredential(MailSuite.Support.Valuestore.UserName, password);

                // Connects to the Exchange Online remote PowerShell endpoint with the
                // Microsoft.Exchange configuration and Basic authentication.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/")
                                                                            , "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                                                                                Credentials);

                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // When getproxy reports that a proxy is in use, the connection takes its proxy
                // settings from the Internet Explorer configuration.
                if (getproxy())
                {
                    connectionInfo.ProxyAccessType = ProxyAccessType.IEConfig;
                }
                // Certificate revocation is not checked, but the CA chain and the host name in the
                // certificate still are. Up to four redirects are followed.
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                // Both timeouts are in milliseconds, so 50000 means 50 seconds for opening the
                // session and for each operation.
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powershell = null;

                try
                {
                    // Open the connection
                    runspace.Open();

                    // and create the powershell object to use to run a command.
                    powershell = PowerShell.Create();

                    // keyIndex pairs the current element of grpData.Values with the same position
                    // in grpData.Keys.ToList(). A Dictionary enumerates Keys and Values in the
                    // same order, so this holds as long as grpData is not changed inside the loop.
                    int keyIndex = 0;

                    foreach (var item in grpData.Values)
                    {
                        // First throws when grdUserTable has no row for this object ID. The
                        // exception escapes to the catch around the runspace work, which sets
                        // strErrorMsg to "RunspaceError" and skips every remaining group.
                        string strIdentityName = grdUserTable.AsEnumerable().Where(r => r.Field<string>("ObjectID") == grpData.Keys.ToList()[keyIndex].ToString()).Select(r => r.Field<string>("Identity")).First();

                        try
                        {
                            // BeginInvoke queues the status text on the UI thread and returns at
                            // once. The surrounding catch therefore only sees failures to queue
                            // the call, not exceptions raised inside the update.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Processing for  " + strIdentityName);
                            }));
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Progress Bar Name ", ex.Message);
                        }

                        // Only the Owners and Members keys lead to a cmdlet call. Any other
                        // changed column is read but skipped.
                        foreach (var subitem in item)
                        {
                            try
                            {
                                Collection<PSObject> OwnerResult = new Collection<PSObject>();
                                // The new value is split on commas, so "a, b," becomes "a", " b"
                                // and "". The Owners branch passes every element on, trimmed and
                                // blank ones included. The Members branch removes empty elements
                                // first.
                                string[] strowners = subitem.Value.ToString().Trim().Split(new char[] { ',' });

                                string strNextworks = string.Empty;

                                if (subitem.Key == "Owners")
                                {
                                    try
                                    {
                                        foreach (string owner in strowners)
                                        {
                                            try
                                            {
                                                OwnerResult.Add(new PSObject(owner.Trim()));
                                            }
                                            catch (Exception) { continue; }
                                        }

                                        // The whole owner list goes to Set-DistributionGroup as
                                        // ManagedBy for the group identified by its object ID, not
                                        // by the Identity shown in the status text.
                                        Command command = new Command("Set-DistributionGroup");
                                        command.Parameters.Add(new CommandParameter("Identity", grpData.Keys.ToList()[keyIndex].ToString()));
                                        command.Parameters.Add(new CommandParameter("ManagedBy", OwnerResult));
                                        Pipeline pipeline = runspace.CreatePipeline();
                                        pipeline.Commands.Add(command);
                                        pipeline.Invoke();

                                        // When the cmdlet reports errors, the errors are logged, a
                                        // note is appended to strErrorMsg, and the database row is
                                        // left unchanged.
                                        if (pipeline.Error != null && pipeline.Error.Count > 0)
                                        {
                                            strErrorMsg += "adding owners";
                                            foreach (dynamic errors in pipeline.Error.ReadToEnd())
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Second", errors.ToString());
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            //Process to retrieve set Owners
                                            Command cmdGetGroup = new Command("Get-DistributionGroup");
                                            // The group is read back so the database holds the
                                            // owners Exchange actually stored, not the text that
                                            // was typed in.
                                            cmdGetGroup.Parameters.Add(new CommandParameter("Identity", grpData.Keys.ToList()[keyIndex].ToString()));
                                            Pipeline Getpipeline = runspace.CreatePipeline();
                                            Getpipeline.Commands.Add(cmdGetGroup);
                                            Collection<PSObject> objResult = Getpipeline.Invoke();

                                            if (Getpipeline.Error != null && Getpipeline.Error.Count > 0)
                                            {
                                                strErrorMsg += " retrieving owners";
                                                foreach (dynamic errors in Getpipeline.Error.ReadToEnd())
                                                {
                                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Second", errors.ToString());
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                string strOwners = string.Empty;

                                                // If Get-DistributionGroup returns nothing, this
                                                // stays empty and the Owners column is updated to an
                                                // empty string.
                                                string[] strRecieved = new string[0];
                                                foreach (PSObject objRes in objResult)
                                                {
                                                    // Only the ManagedBy value of the last returned
                                                    // object is kept, one entry per owner.
                                                    strRecieved = ((((PSMemberInfo)objRes.Properties["ManagedBy"]).Value as PSObject).BaseObject as System.Collections.ArrayList).Cast<object>().Select(m => m.ToString()).ToArray();
                                                }

                                                try
                                                {
                                                    foreach (string nextworkid in strRecieved)
                                                    {
                                                        // Each ManagedBy entry is matched on Identity in the
                                                        // latest session of the user table. First throws on
                                                        // a miss, the empty catch ends the loop, and names
                                                        // resolved before the miss are kept. For
                                                        // ["x","y","z"] with y unknown, strOwners ends as
                                                        // "NameX,".
                                                        string strItem = Convert.ToString(dtMecontacts.AsEnumerable().Where(row => row.Field<string>("Identity") == nextworkid).Select(row => row.Field<string>("Display Name")).First());
                                                        strOwners = strOwners + strItem + ",";
                                                    }
                                                }
                                                catch (Exception) { }

                                                // Updates only the row for this object ID within the
                                                // newest session of the group table. TrimEnd turns
                                                // "NameX,NameY," into "NameX,NameY".
                                                if (shdatabasetype == 0)
                                                {
                                                    OleDbConnection sqlCon = (OleDbConnection)objSqlObject;
                                                    // OleDb binds the ? placeholders by position and
                                                    // ignores parameter names, so Owners has to be added
                                                    // before ObjectID.
                                                    OleDbCommand ins = new OleDbCommand("Update " + strGroupTable + " Set [Owners] = ? where [ObjectID] = ? and [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strGroupTable + ")", sqlCon);
                                                    ins.Parameters.AddWithValue("@Owners", strOwners.TrimEnd(new char[] { ',' }));
                                                    ins.Parameters.AddWithValue("@ObjectID", grpData.Keys.ToList()[keyIndex].ToString());
                                                    ins.ExecuteNonQuery();
                                                }
                                                else if (shdatabasetype == 1)
                                                {
                                                    SqlConnection sqlCon = (SqlConnection)objSqlObject;
                                                    // SqlClient binds by name, so the @Owners and
                                                    // @ObjectID placeholders must match the names given
                                                    // to AddWithValue.
                                                    SqlCommand ins = new SqlCommand("Update " + strGroupTable + " Set [Owners] = @Owners where [ObjectID] = @ObjectID and [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strGroupTable + ")", sqlCon);
                                                    ins.Parameters.AddWithValue("@Owners", strOwners.TrimEnd(new char[] { ',' }));
                                                    ins.Parameters.AddWithValue("@ObjectID", grpData.Keys.ToList()[keyIndex].ToString());
                                                    ins.ExecuteNonQuery();
                                                }
                                                else if (shdatabasetype == 2)
                                                {
                                                    SQLiteConnection sqlCon = (SQLiteConnection)objSqlObject;
                                                    SQLiteCommand ins = new SQLiteCommand("Update " + strGroupTable + " Set [Owners] = @Owners where [ObjectID] = @ObjectID and [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strGroupTable + ")", sqlCon);
                                                    ins.Parameters.AddWithValue("@Owners", strOwners.TrimEnd(new char[] { ',' }));
                                                    ins.Parameters.AddWithValue("@ObjectID", grpData.Keys.ToList()[keyIndex].ToString());
                                                    ins.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "Assigned Owner", ex.Message);
                                    }
                                }
                                else if (subitem.Key == "Members")
                                {
                                    try
                                    {
                                        // The new membership goes to
                                        // Update-DistributionGroupMember as one complete list for
                                        // the group's object ID.
                                        Command command = new Command("Update-DistributionGroupMember");
                                        command.Parameters.Add(new CommandParameter("Identity", grpData.Keys.ToList()[keyIndex].ToString()));
                                        // No non-empty element means the edited member list is
                                        // empty. Members is then passed as null, which leaves the
                                        // group with no members. Otherwise blank entries such as
                                        // the one from a trailing comma are dropped first.
                                        if (strowners.Any(x => !string.IsNullOrEmpty(x)))
                                        {
                                            strowners = strowners.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                                            foreach (string owner in strowners)
                                            {
                                                try
                                                {
                                                    OwnerResult.Add(new PSObject(owner.Trim()));
                                                }
                                                catch (Exception) { continue; }
                                            }
                                            command.Parameters.Add(new CommandParameter("Members", OwnerResult));
                                        }
                                        else
                                        {
                                            command.Parameters.Add(new CommandParameter("Members", null));
                                        }

                                        // Confirm is set to false because the cmdlet would
                                        // otherwise ask for confirmation, which a remote pipeline
                                        // cannot answer.
                                        command.Parameters.Add(new CommandParameter("Confirm", false));

                                        // Add the command to the pipeline instance
                                        Pipeline pipeline = runspace.CreatePipeline();
                                        pipeline.Commands.Add(command);

                                        // And Invoke the command
                                        pipeline.Invoke();

                                        if (pipeline.Error != null && pipeline.Error.Count > 0)
                                        {
                                            strErrorMsg += " adding Members";
                                            foreach (dynamic errors in pipeline.Error.ReadToEnd())
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Second", errors.ToString());
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            //Process to retrieve set Members
                                            Command cmdGetGroup = new Command("Get-DistributionGroupMember");
                                            // Membership is read back so the stored value reflects
                                            // what Exchange holds after the update.
                                            cmdGetGroup.Parameters.Add(new CommandParameter("Identity", grpData.Keys.ToList()[keyIndex].ToString()));
                                            Pipeline Getpipeline = runspace.CreatePipeline();
                                            Getpipeline.Commands.Add(cmdGetGroup);
                                            Collection<PSObject> objResult = Getpipeline.Invoke();

                                            if (Getpipeline.Error != null && Getpipeline.Error.Count > 0)
                                            {
                                                strErrorMsg += "retrieving Members";
                                                foreach (dynamic errors in Getpipeline.Error.ReadToEnd())
                                                {
                                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Second", errors.ToString());
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                string strmembers = string.Empty;

                                                foreach (PSObject objRes in objResult)
                                                {
                                                    // Display names are joined with " , ", a different
                                                    // separator from the Owners column. Members A and B
                                                    // give "A , B , ", which the TrimEnd below reduces
                                                    // to "A , B".
                                                    strmembers = strmembers + ((PSMemberInfo)objRes.Properties["DisplayName"]).Value.ToString() + " , ";
                                                }

                                                char[] charArray = new char[] { ',', ' ' };
                                                string strRecievedList = (strmembers).TrimEnd(charArray);

                                                if (shdatabasetype == 0)
                                                {
                                                    OleDbConnection sqlCon = (OleDbConnection)objSqlObject;
                                                    // As with the Owners update, the OleDb placeholders
                                                    // are positional, so Members has to be added before
                                                    // ObjectID.
                                                    OleDbCommand ins = new OleDbCommand("Update " + strGroupTable + " Set [Members] = ? where [ObjectID] = ? and [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strGroupTable + ")", sqlCon);
                                                    ins.Parameters.AddWithValue("@Members", strRecievedList);
                                                    ins.Parameters.AddWithValue("@ObjectID", grpData.Keys.ToList()[keyIndex].ToString());
                                                    ins.ExecuteNonQuery();
                                                }
                                                else if (shdatabasetype == 1)
                                                {
                                                    SqlConnection sqlCon = (SqlConnection)objSqlObject;
                                                    SqlCommand ins = new SqlCommand("Update " + strGroupTable + " Set [Members] = @Members where [ObjectID] = @ObjectID and [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strGroupTable + ")", sqlCon);
                                                    ins.Parameters.AddWithValue("@Members", strRecievedList);
                                                    ins.Parameters.AddWithValue("@ObjectID", grpData.Keys.ToList()[keyIndex].ToString());
                                                    ins.ExecuteNonQuery();
                                                }
                                                else if (shdatabasetype == 2)
                                                {
                                                    SQLiteConnection sqlCon = (SQLiteConnection)objSqlObject;
                                                    SQLiteCommand ins = new SQLiteCommand("Update " + strGroupTable + " Set [Members] = @Members where [ObjectID] = @ObjectID and [MSession IndexID] IN (select MAX([MSession IndexID]) from " + strGroupTable + ")", sqlCon);
                                                    ins.Parameters.AddWithValue("@Members", strRecievedList);
                                                    ins.Parameters.AddWithValue("@ObjectID", grpData.Keys.ToList()[keyIndex].ToString());
                                                    ins.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Third", ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Each changed column has its own catch, so a failure on Owners
                                // does not stop the Members change for the same group.
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Third", ex.Message);
                            }
                        }

                        // The index moves forward once per group, after all of its columns, so it
                        // stays in step with the Values enumeration.
                        keyIndex++;
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Third", ex.Message);
                    // This replaces any notes gathered so far with a single marker for the failed
                    // run.
                    strErrorMsg = "RunspaceError";
                }
                finally
                {
                    try
                    {
                        // The runspace is created for this call, so it is closed and disposed with
                        // or without MFA, and the local PowerShell object and the credential
                        // reference are released.
                        if (runspace != null)
                        {
                            // If Open failed, powershell is still null, so the Dispose call below
                            // throws. That exception is logged by the catch here after the
                            // runspace has already been closed.
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        powershell.Dispose();
                        powershell = null;
                        Credentials = null;
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Fourth", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from building grpData or setting up the credential and
                // connection, before the runspace exists.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyGroupOffice365 - Fourth", ex.Message);
            }
        }

        #endregion Update Distribution Group

        #region Assign Licenses

        /// <summary>
        /// Sets UsageLocation only when three things hold: an entry in userInfoColl has an ObjectId
        /// equal to the bulk user's UserPrincipalName, that entry's UsageLocation is null, and
        /// isChecked is true. If FindUser returns null, the property set throws and the exception
        /// is logged. If GetCountryCode finds no match, an empty string is assigned.
        /// </summary>
        private void CheckforLocationSet(ActiveDirectoryClient graphClient, global::LicenseManager.frmLicenses.BulkUsersInformation bulkuserinfo, string UserName, string Password)
        {
            try
            {
                var users = userInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.ObjectId == bulkuserinfo.UserPrincipalName);
                if ((users.ToList().Count > 0) && (users.ToList()[0].UsageLocation == null) && (isChecked == true))
                {
                    var usr = FindUser(bulkuserinfo.UserPrincipalName, graphClient);
                    usr.UsageLocation = GetCountryCode(LocationSet);
                    // Wait blocks until the Graph update finishes. A failure arrives wrapped in an
                    // AggregateException, whose message is what gets logged.
                    usr.UpdateAsync().Wait();

                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "CheckforLocationSet", ex.Message);
            }
        }

        /// <summary>
        /// Downloads every user page into memory, then keeps users whose UserPrincipalName equals
        /// upn exactly, compared case-sensitively with ==. Returns the first match as User, or null
        /// when there is no match, when the match is not a User, or after a logged failure.
        /// </summary>
        public User FindUser(string upn, ActiveDirectoryClient activeDirectoryClient)
        {

            try
            {
                List<IUser> retrievedUsers = new List<IUser>();

                // Result blocks the calling thread until the first page arrives, and does the same
                // for each later page.
                var pagedCollection = activeDirectoryClient.Users.ExecuteAsync().Result;
                bool morePages = false;
                do
                {
                    // The flag is cleared at the top of each pass and set again only when another
                    // page has been fetched, so the loop ends after the last page.
                    morePages = false;
                    foreach (var user in pagedCollection.CurrentPage.ToList())
                    {
                        retrievedUsers.Add(user);
                    }
                    if (pagedCollection.MorePagesAvailable)
                    {
                        pagedCollection = pagedCollection.GetNextPageAsync().Result;
                        morePages = true;
                    }
                } while (morePages);

                var user1 = retrievedUsers.Cast<IUser>().Where(userName => userName.UserPrincipalName == upn);

                if (user1.ToList().Count > 0)
                {
                    return user1.ToList()[0] as User;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "finduser", ex.Message);
                ActiveErrorLogWriter.WriteToLog(ModuleName, "finduser", new object[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                return null;
            }
        }

        /// <summary>
        /// Starts with the page after the given one and replaces retrievedUsers with that page's
        /// users whose ObjectId equals the UserPrincipalName argument. It recurses one level per
        /// page until a match is found or there are no pages left. On an exception, retrievedUsers
        /// keeps whatever it was last set to.
        /// </summary>
        private void GetRecursiveUser(ref List<IUser> retrievedUsers, Microsoft.Azure.ActiveDirectory.GraphClient.Extensions.IPagedCollection<IUser> pagedCollection, string UserPrincipalName)
        {
            try
            {
                var nextPage = pagedCollection.GetNextPageAsync().Result;
                retrievedUsers = nextPage.CurrentPage.Where(user => user.ObjectId.Equals(UserPrincipalName)).ToList();
                if (retrievedUsers.Count == 0 && nextPage.MorePagesAvailable)
                {
                    GetRecursiveUser(ref retrievedUsers, nextPage, UserPrincipalName);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "GetRecursiveUser", ex.Message);
            }
        }

        /// <summary>
        /// Compares the exact English region name of each installed specific culture with fullName.
        /// For example, "Germany" yields "DE". Returns an empty string when nothing matches or
        /// enumeration fails.
        /// </summary>
        private string GetCountryCode(string fullName)
        {
            string twoLetterIsoCode = string.Empty;
            try
            {
                // Only specific cultures carry a region. Adding installed Win32 cultures widens
                // the set that can be searched.
                foreach (CultureInfo cultureInfo in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures))
                {
                    try
                    {
                        // Some cultures share a generic LCID that RegionInfo rejects. The inner
                        // catch skips those and moves on to the next culture.
                        RegionInfo regionInfo = new RegionInfo(cultureInfo.LCID);
                        if (regionInfo.EnglishName == fullName)
                        {

                            twoLetterIsoCode = regionInfo.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {

            }
            return twoLetterIsoCode;
        }

        #endregion Assign Licenses
    }
}
