/*
 * Collects two tenant reports and stores each run as a numbered session. One lists Exchange public
 * folders with path, item count and size, and the other lists Microsoft Graph groups with type,
 * creation date and member count. Each method reads the tenant's database settings and takes the
 * highest Session Index in its own table plus one. It then builds a DataTable whose rows all carry
 * that session number and one shared timestamp, writes it with WritetoDatabase, and refreshes the
 * matching chart. Status text reaches objStatusUpdater through the Dispatcher, and most failures
 * are logged rather than rethrown, so a failing folder or group simply has no row.
 */
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media.Animation;
using NormeBex;
using System.Threading.Tasks;
using System.Windows.Threading;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using MailSuite.Support;
using Microsoft.Graph;
using System.Net.Http;
using Newtonsoft.Json;
using MailSuite.Support.GraphProperties;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using Microsoft.Exchange.WebServices.Data;
using Task = System.Threading.Tasks.Task;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportOne.xaml
    /// </summary>
    public partial class ChartingReportOne : UserControl
    {
        /// <summary>
        /// Builds one public folder session. The status post and the token request are awaited, but
        /// the EWS bind, search and load calls block the calling thread. IsRunning is cleared in
        /// the finally block whether or not collection succeeds.
        /// </summary>
        private async Task EnumeratePublicFolder(string UserName, string Password,bool doCheck)
        {
            if(doCheck)
            {
                // The loading panel is shown only when doCheck is true, and the matching stop at
                // the end checks the same flag.
                this.LoadingPanelStart();
            }

            try
            {
                // Awaiting the DispatcherOperation waits until the UI has handled the status text.
                // A failed post is only logged, and collection goes on.
                await Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
                }));
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumeratePublicFolder - Collecting Data ", ex.Message);
            }
            string logFolder = Common.getLogFOlder();
            // The settings file sits under the log folder, in a fixed subfolder, and is looked up
            // per tenant through Valuestore.TenantName.
            string fileName = logFolder + "\\Pelvera Office 365 Management Suite Settings\\ServerSettings.XML";
            DatabaseSettings objDatabaseManager = new DatabaseSettings();
            string tblName = "GetPublicFolderV4_tbl_1";
            string databaseName = "";
            string databaseUser = "";
            string dataabasePwd = "";
            Int16 dataabseport = 0;
            Int16 dbserveroption = 0;
            object maxSessionId = "";
            // Fills the ref arguments from the XML and returns the connection as an object. Its
            // real type follows dbserveroption: 0 is OleDb, 1 is SQL Server and 2 is SQLite,
            // matching the casts below. For any other value no branch runs, maxSessionId stays
            // empty and the session becomes 1.
            object connection = objDatabaseManager.GetSqlServerSettingsFromXML(fileName, ref dataabseport, ref databaseName, ref databaseUser, ref dataabasePwd, ref dbserveroption, Valuestore.TenantName);
            // The timestamp is taken once, so every row of this run and the chart refresh share
            // exactly the same Current Date.
            System.DateTime CurrentDate = DateTime.Now;
            Common.ConvertValueToDbtype(CurrentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbserveroption);
            try
            {

                // The next session number is the highest stored Session Index plus one. If the
                // lookup throws, maxSessionId stays an empty string and the session starts at 1.
                if (dbserveroption == 0)
                {

                    OleDbConnection osqlConn = (OleDbConnection)connection;
                    SqlConnection objsqlConnection = new SqlConnection();
                    using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + tblName + "", osqlConn))
                    {
                        maxSessionId = cmd.ExecuteScalar();

                    }
                }
                else if (dbserveroption == 1)
                {

                    SqlConnection osqlConn = (SqlConnection)connection;
                    OleDbConnection objsqlConnection = new OleDbConnection();
                    using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + tblName + "", osqlConn))
                    {
                        maxSessionId = cmd.ExecuteScalar();
                    }
                }
                else if (dbserveroption == 2)
                {

                    SQLiteConnection osqlConn = (SQLiteConnection)connection;
                    OleDbConnection objsqlConnection = new OleDbConnection();
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + tblName + "", osqlConn))
                    {
                        maxSessionId = cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumeratePublicFolder", ex.Message);
            }

            int sesID;
            // A DBNull maximum prints as an empty string. For example, if the table's highest
            // Session Index is 4, sesID becomes 5 and every row written by this run is tagged 5.
            if (!string.IsNullOrEmpty(maxSessionId.ToString()))
            {
                sesID = int.Parse(maxSessionId.ToString());
                sesID += 1;
            }
            else
                sesID = 1;


            try
            {
                ExchangeService Service = new ExchangeService();
                ExchangeMailExtractor.ExchangeMail mailExtractor = new ExchangeMailExtractor.ExchangeMail();
                MailExport.ProfileManager objProfileManager = new MailExport.ProfileManager();
                NetworkCredential userProfile;
                userProfile = (NetworkCredential)objProfileManager.GetNetworkCredential(Valuestore.UserName);

                if (!Valuestore.UseMFA)
                {
                    // Without MFA, the service signs in with the user name and password of the
                    // saved profile for Valuestore.UserName.
                    Service.Credentials = new WebCredentials(userProfile.UserName, userProfile.Password);
                }
                else
                {
                    string token = string.Empty;
                    // With MFA, an OAuth token is requested for the EWS AccessAsUser.All scope and
                    // awaited.
                    var accesstoken = Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                    token = await accesstoken;
                    // A null or empty token is only logged. The code then goes on with no
                    // credentials set on the service, and any exception from the later EWS calls
                    // lands in the outer catch.
                    if (token != null && token != string.Empty)
                    {
                        Service.Credentials = new OAuthCredentials(token);
                    }
                    else
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumeratePublicFolder", "EWS");

                    }
                }

                Service.WebProxy = setProxy();
                Service.TraceEnabled = true;
                // SCP lookup is off and the URL is fixed to the Exchange Online EWS endpoint, so
                // the service is pointed straight at that address.
                Service.EnableScpLookup = false;
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                // The extractor gets the profile's credentials with empty domain and server names,
                // and Connect is handed the already configured service.
                mailExtractor.Username = userProfile.UserName;
                mailExtractor.Domainname = string.Empty;
                mailExtractor.password = userProfile.Password;
                mailExtractor.Servername = string.Empty;
                mailExtractor.GetInput();
                mailExtractor.Connect(Service);


                // This collection receives the root, each top-level folder and whatever
                // GetSubFOlders adds, and it is the only input to the row-building loop below.
                System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Folder> arrPublicfolders = new System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Folder>();
                int _publicFolderIndex = 0;
                int _publicFolderPageSize = 100;
                bool _publicFolderElementReturned = true;
                FindFoldersResults _folderResult = null;

                // Pages through the root's child folders 100 at a time. For example, with 250
                // folders the offsets are 0, 100 and 200; the third page reports MoreAvailable
                // false, which ends the loop.
                while (_publicFolderElementReturned)
                {

                    Microsoft.Exchange.WebServices.Data.FolderView _folderview = new FolderView(_publicFolderPageSize, _publicFolderIndex);
                    // The root is bound and added on every pass, before that page's children.
                    Microsoft.Exchange.WebServices.Data.Folder rootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, WellKnownFolderName.PublicFoldersRoot);
                    arrPublicfolders.Add(rootFolder);
                    _folderResult = Service.FindFolders(WellKnownFolderName.PublicFoldersRoot, _folderview);

                    foreach (Microsoft.Exchange.WebServices.Data.Folder _fold in _folderResult.Folders)
                    {
                        try
                        {
                            // The folder is added before its children are searched, so it stays in
                            // the collection even if the child search throws.
                            arrPublicfolders.Add(_fold);

                            // The child check reuses the current view, with its page size and
                            // offset. GetSubFOlders receives the folder and the shared collection
                            // only when that search reports a TotalCount above zero.
                            if (_fold.FindFolders(_folderview).TotalCount > 0)
                            {
                                GetSubFOlders(_fold, arrPublicfolders);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Inner errors go to the Log subfolder of the log folder under fixed
                            // lowercase module and method names, and the loop moves on to the next
                            // folder.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("chartingreportone", "enumeratepublicfolder", ex.Message);
                        }
                    }
                    if (!_folderResult.MoreAvailable)
                    {
                        _publicFolderElementReturned = false;
                    }


                    if (_publicFolderElementReturned)
                    {
                        // The offset advances only while more pages remain, so the final page's
                        // offset is never used.
                        _publicFolderIndex += _publicFolderPageSize;
                    }

                }



                DataTable dtDatabase = new DataTable();


                dtDatabase.Columns.Add("Folder Name");
                dtDatabase.Columns.Add("Folder Path");
                dtDatabase.Columns.Add("Item Count");
                dtDatabase.Columns.Add("Folder Size(MB)");
                // Only Session Index and Current Date are typed; the other four columns hold text.
                dtDatabase.Columns.Add("Session Index", typeof(int));
                dtDatabase.Columns.Add("Current Date", typeof(DateTime));
                if (arrPublicfolders.Count > 0)
                {
                    foreach (Microsoft.Exchange.WebServices.Data.Folder _PublicFolder in arrPublicfolders)
                    {
                        try
                        {
                            // Entries whose lowercased display name is either spelling of the IPM
                            // subtree name get no row.
                            if (_PublicFolder.DisplayName.ToLower() != "ipm.subtree" && _PublicFolder.DisplayName.ToLower() != "ipm_subtree")
                            {
                                
                                // The path comes from extended MAPI property 0x66B5 read as a
                                // string, loaded together with the first-class properties.
                                ExtendedPropertyDefinition pt_path = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                                PropertySet _propsPublicPath = new PropertySet(BasePropertySet.FirstClassProperties);
                                _propsPublicPath.Add(pt_path);
                                object oresPublicPath = null;
                                _PublicFolder.Load(_propsPublicPath);
                                _PublicFolder.TryGetProperty(pt_path, out oresPublicPath);
                                // Encodes the path to UTF-16 bytes, writes them as dash-separated
                                // hex, swaps each "FE-FF" pair for "5C-00", removes the dashes,
                                // and decodes the bytes back to a string. If the property is
                                // missing, the cast gives null, GetBytes throws, and the catch
                                // below drops that folder.
                                string PublicFolderPath = System.Text.Encoding.Unicode.GetString(HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((string)oresPublicPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                // The size is extended property 0x0E08 read as a long, which needs
                                // a second Load that includes it.
                                ExtendedPropertyDefinition pt_publiceFolderSize = new ExtendedPropertyDefinition(0x0E08, MapiPropertyType.Long);
                                PropertySet _propsPublicSize = new PropertySet(BasePropertySet.FirstClassProperties);
                                _propsPublicSize.Add(pt_publiceFolderSize);
                                _PublicFolder.Load(_propsPublicSize);
                                long oresItem;
                                // If the property is absent, TryGetProperty returns false and
                                // oresItem keeps the long default of 0.
                                _PublicFolder.TryGetProperty(pt_publiceFolderSize, out oresItem);

                                // SizeSuffix formats the raw value, and the result is stored as
                                // text in the size column.
                                string pulicSize = SizeSuffix(oresItem, 4);
                                
                                DataRow drObj = dtDatabase.NewRow();
                                drObj["Folder Name"] = _PublicFolder.DisplayName;
                                drObj["Folder Path"] = PublicFolderPath;
                                drObj["Item Count"] = _PublicFolder.TotalCount;
                                drObj["Folder Size(MB)"] = pulicSize;
                                drObj["Session Index"] = sesID;
                                drObj["Current Date"] = CurrentDate;
                                dtDatabase.Rows.Add(drObj);
                            }
                        }
                        catch(Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumeratePublicFolder_foreach", ex.Message);
                        }

                    }

                }
                // Nothing is written and the chart is not refreshed when no folder produced a row,
                // so that session number is never stored.
                if (dtDatabase.Rows.Count > 0)
                {
                    WritetoDatabase(connection, dtDatabase, tblName);
                    // The chart is refreshed with the same session number and timestamp that tag
                    // the rows just written.
                    await FillPublicFolderChart(false, sesID, CurrentDate);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumeratePublicFolder", ex.Message);
            }
            finally
            {
                IsRunning = false;
            }

            

            // The panel is stopped only when doCheck is set and iCount is nonzero; otherwise it
            // stays as it was.
            if (doCheck && iCount != 0)
            {
                this.LoadingPanelStop();
            }
        }
        
        
        /// <summary>
        /// Builds one group session synchronously. Graph and HTTP calls block through .Result, and
        /// status posts are queued with BeginInvoke without waiting for them.
        /// </summary>
        private  void EnumerateTopDistributionGroup(string UserName, string Password,bool doCheck)
        {

            if(doCheck)
            {
                this.LoadingPanelStart();
            }

                
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
                }));
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTopDistributionGroup - Collecting Data ", ex.Message);
            }
            // The -1 never survives, because the check below always assigns either the next
            // session number or 1.
            int sesID = -1;
            object maxSessionId = "";
            string fileName = Common.getLogFOlder() + "\\Pelvera Office 365 Management Suite Settings\\ServerSettings.XML";
            DatabaseSettings objDatabaseManager = new DatabaseSettings();
            // Groups are stored in their own table, so their session numbers run separately from
            // the public folder sessions.
            string tblName = "GetDistributionGroup_tbl_3";
            string databaseName = "";
            string databaseUser = "";
            string dataabasePwd = "";
            Int16 dataabseport = 0;
            Int16 dbserveroption = 0;
            object connection = objDatabaseManager.GetSqlServerSettingsFromXML(fileName, ref dataabseport, ref databaseName, ref databaseUser, ref dataabasePwd, ref dbserveroption, Valuestore.TenantName);
            System.DateTime CurrentDate = DateTime.Now;
            Common.ConvertValueToDbtype(CurrentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbserveroption);
            try
            {

                if (dbserveroption == 0)
                {
                    OleDbConnection osqlConn = (OleDbConnection)connection;
                    SqlConnection objsqlConnection = new SqlConnection();
                    using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + tblName + "", osqlConn))
                    {
                        maxSessionId = cmd.ExecuteScalar();

                    }
                }
                else if (dbserveroption == 1)
                {
                    SqlConnection osqlConn = (SqlConnection)connection;
                    OleDbConnection objsqlConnection = new OleDbConnection();
                    using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + tblName + "", osqlConn))
                    {
                        maxSessionId = cmd.ExecuteScalar();
                    }
                }
                else if (dbserveroption == 2)
                {
                    SQLiteConnection osqlConn = (SQLiteConnection)connection;
                    OleDbConnection objsqlConnection = new OleDbConnection();
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + tblName + "", osqlConn))
                    {
                        maxSessionId = cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumeratetopdistributiongroup", ex.Message);
            }

            // As above, an empty or DBNull maximum starts the session at 1. A failed lookup also
            // leaves maxSessionId as "", which gives session 1.
            if (!string.IsNullOrEmpty(maxSessionId.ToString()))
            {
                sesID = int.Parse(maxSessionId.ToString());
                sesID += 1;
            }
            else
                sesID = 1;




            // arrgroups holds every group from all pages. properties holds the most recent members
            // page and is shared across groups. userCollection is reused for each group's member
            // count.
            List<Microsoft.Graph.Group> arrgroups = new List<Microsoft.Graph.Group>();
            RootObject properties = new RootObject();
            List<PropertyBag> userCollection = new List<PropertyBag>();

            DataTable dtDatabase = new DataTable();

            dtDatabase.Columns.Add("Display Name");
            dtDatabase.Columns.Add("Mail Address");
            dtDatabase.Columns.Add("Member Count");
            dtDatabase.Columns.Add("Group Type");
            dtDatabase.Columns.Add("Created Date", typeof(DateTime));
            dtDatabase.Columns.Add("Session Index", typeof(int));
            dtDatabase.Columns.Add("Current Date", typeof(DateTime));

            try
            {
                // The Graph client is created for the tenant and application IDs, and the first
                // page of groups is fetched with the default page size.
                var graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                var requestBuilder = graphClient.Groups.Request();
                var requestgroups = requestBuilder.GetAsync().Result;
                bool complete = false;

                // complete is true only when a next page was fetched, so the loop runs once more
                // to add it. For example, with three pages the first pass adds page 1 and fetches
                // page 2, the second adds page 2 and fetches page 3, and the third adds page 3,
                // finds no next page and exits.
                do
                {
                    complete = false;
                    foreach (var directoryObjects in requestgroups.CurrentPage.ToList())
                    {

                        arrgroups.Add(directoryObjects);

                    }
                    if (requestgroups.NextPageRequest != null)
                    {
                        requestgroups = requestgroups.NextPageRequest.GetAsync().Result;
                        complete = true;
                    }


                    
                    try
                    {
                        // The count is copied to a local, so the queued delegate shows the number
                        // collected at this moment rather than a later list size.
                        int collectedCount = arrgroups.Count;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Collected information for " + collectedCount + " groups...");
                        }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTopDistributionGroup - Loading Report ", ex.Message);
                    }
                        

                } while (complete);
                if (arrgroups.Count > 0)
                {

                    foreach (var propertyBag in arrgroups)
                    {
                        try
                        {
                            try
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                                {
                                    objStatusUpdater.OnProcessStatusUpdate("Fetching member information for the group: " + propertyBag.DisplayName + "...");
                                }));
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTopDistributionGroup - Loading Report ", ex.Message);
                            }

                            // Clearing for each group makes the member count per group instead of
                            // a running total.
                            userCollection.Clear();
                            DataRow drObj = dtDatabase.NewRow();

                            drObj["Display Name"] = propertyBag.DisplayName;
                            drObj["Mail Address"] = propertyBag.Mail;

                            // A null CreatedDateTime throws here, and so does a null GroupTypes in
                            // the check below. The outer per-group catch logs the error, and that
                            // group gets no row.
                            drObj["Created Date"] = propertyBag.CreatedDateTime.Value.UtcDateTime.ToLocalTime();
                            string groupType = string.Empty;
                            // "Unified" in GroupTypes wins first. Otherwise SecurityEnabled true
                            // gives Security Group, and false or null gives Distribution List. A
                            // group with GroupTypes ["Unified"] and SecurityEnabled true is
                            // therefore an Office 365 Group.
                            if (propertyBag.GroupTypes.ToList().Count > 0 && propertyBag.GroupTypes.Contains("Unified"))
                            {
                                groupType = "Office 365 Group";
                            }
                            else if (propertyBag.SecurityEnabled == true)
                            {
                                groupType = "Security Group";
                            }
                            else
                            {
                                groupType = "Distribution List";
                            }
                            drObj["Group Type"] = groupType;
                            if (propertyBag.Id != null)
                            {

                                // Each group gets a fresh token and HttpClient, and its members
                                // are read from the beta members endpoint under
                                // Valuestore.AzureResourceUrl.
                                var tocken = MailSuite.Support.Common.GetAuthResult();
                                var client = new HttpClient();
                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + tocken);
                                string nodes = string.Format(Valuestore.AzureResourceUrl + "/beta/groups/{0}/members", propertyBag.Id);
                                do
                                {
                                    // After the first request, the nextPage link from the previous
                                    // response replaces the group URL. The loop exits only when
                                    // that link is empty, so the next group starts again from its
                                    // own URL.
                                    if (!string.IsNullOrEmpty(properties.nextPage))
                                    {
                                        nodes = properties.nextPage;
                                    }
                                    HttpResponseMessage response = client.GetAsync(nodes, HttpCompletionOption.ResponseContentRead).Result;
                                    string jsonresult = response.Content.ReadAsStringAsync().Result;
                                    try
                                    {
                                        // A failed status is logged with its reason and body, but
                                        // the body is still deserialized below. Any exception from
                                        // that goes to the per-group catch.
                                        if (!response.IsSuccessStatusCode)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enemeratetopdistributiongroup", response.ReasonPhrase);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enemeratetopdistributiongroup", jsonresult);

                                        }
                                    }
                                    catch
                                    { }
                                    // The JSON is parsed as it is, so escaped characters in the
                                    // member data keep their meaning.
                                    RootObject response1 = JsonConvert.DeserializeObject<RootObject>(jsonresult);
                                    properties = response1;

                                    // Every entry on every page is added, so Member Count is the
                                    // total number of entries the endpoint returned for the group.
                                    foreach (var objectsCollection in response1.value)
                                    {
                                        try
                                        {
                                            userCollection.Add(objectsCollection);
                                        }
                                        catch(Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumeratetopdistributiongroup", ex.Message);
                                        }
                                    }

                                } while (!string.IsNullOrEmpty(properties.nextPage));

                                drObj["Member Count"] = userCollection.Count;
                            }
                            else
                            {
                                // A group without an Id is recorded with zero members and no
                                // request is made.
                                drObj["Member Count"] = 0;
                            }

                            drObj["Session Index"] = sesID;
                            drObj["Current Date"] = CurrentDate;
                            dtDatabase.Rows.Add(drObj);
                            // Each row is committed right after it is added, so every stored row
                            // is in the Unchanged state when WritetoDatabase receives the table.
                            dtDatabase.AcceptChanges();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumeratetopdistributiongroup", ex.Message);
                        }
                    }
                }
                // As with public folders, the database write and chart refresh happen only when at
                // least one group produced a row.
                if (dtDatabase.Rows.Count > 0)
                {
                    //updating information in database
                    try
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Writing collected information to database...");
                        }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTopDistributionGroup - Loading Report ", ex.Message);
                    }
                    WritetoDatabase(connection, dtDatabase, tblName);
                    // The chart is refreshed with the same session number and timestamp written
                    // into every row of this run.
                    this.FillTopDistributionGroup(false, sesID, CurrentDate);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumeratetopdistributiongroup", ex.Message);
            }

            

            // This stop mirrors the earlier start and also needs iCount to be nonzero.
            if (doCheck && iCount != 0)
            {
                this.LoadingPanelStop();
            }
        }
    }
}
