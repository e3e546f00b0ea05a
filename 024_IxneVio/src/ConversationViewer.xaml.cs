/*
 * Builds permission reports for Exchange recipients and stores them in the Cache_SendAsUsers
 * table. GenerateSendAsUsers drives the work: it reads the newest session of cached mailbox and
 * group (or shared-mailbox) rows from whichever database GetDBConnection returns, and rebuilds the
 * mailbox cache with GenerateAnayticsMailbox when it is empty. It then records the
 * Get-RecipientPermission entries for the selected user and passes the group part of the selection
 * to GetRecipientPermission or GetSharedPermission. Each permission holder is matched against the
 * cached mailbox table, and entries with no match are dropped. The constructor splits its input on
 * "[VSS]", sets the report fields and starts the status updater unless the input is "Cancel".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Pelvera.Office.Application.ActiveDirectory.ExchangeOnline;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Microsoft.SharePoint.Client;
using SP = Microsoft.SharePoint.Client;
using Pelvera.Office.Application;
using O365Planning.Collection;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Security;
using System.ServiceProcess;
using System.Web;
using Microsoft.Graph;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ConversationViewer.xaml
    /// </summary>
    public partial class ConversationViewer : UserControl
    {
        /// <summary>
        /// Passed as the module tag in every error-log entry written by this class.
        /// </summary>
        private string ModuleName = "ConversationViewer";
        /// <summary>
        /// The constructor replaces this instance and subscribes to it, but only when exVal is not
        /// "Cancel".
        /// </summary>
        private ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);
        bool noData;
        /// <summary>
        /// The constructor sets this either to the last "[VSS]" segment of exVal or to
        /// "Conversation Search".
        /// </summary>
        string ExportReportName = string.Empty;
        /// <summary>
        /// Set to "User Report" only on the Response Time Report path of the constructor.
        /// </summary>
        string UserReportStatus = string.Empty;
        public DataTable exportdatatable = new DataTable();
        private Dictionary<string, string[]> lstItemSelection = new Dictionary<string, string[]>();
        bool isProcessEnded;
        /// <summary>
        /// The constructor always overwrites this with IsInternalFrame, even when that argument is
        /// null, so the initial true value never survives construction.
        /// </summary>
        Nullable<bool> IsInternalFix = true;
        /// <summary>
        /// The constructor sets this to the first "[VSS]" segment of exVal on the report path, or
        /// to the whole of exVal otherwise.
        /// </summary>
        string exceedVal = string.Empty;
        List<Holiday> lstAllHolidays;
        List<AllRecordAccord> lstRecordAccord;
        List<ConversationFilterValue> lstProps;
        List<ShareMailinbox> newsharedMailboxList = new List<ShareMailinbox>();
        List<ShareMailinbox> TempInbox = new List<ShareMailinbox>();
        List<ShareMailinbox> TempOUtbox = new List<ShareMailinbox>();
        Dictionary<string, DateTime> SharedSentcount = new Dictionary<string, DateTime>();
        Dictionary<string, DateTime> Sharedinboxcount = new Dictionary<string, DateTime>();
        List<DateTime> SharedSentitems = new List<DateTime>();
        Dictionary<string, string> lstsendasSharedMB = new Dictionary<string, string>();

        #region **************Constructors**************
        /// <summary>
        /// exVal is treated as "value[VSS]report name". The report branch is taken when the last
        /// segment contains "Response Time Report". For example, "X[VSS]Response Time Report" gives
        /// exceedVal "X" and ExportReportName "Response Time Report". An exVal with no marker, such
        /// as "Response Time Report", also takes that branch, and exceedVal then equals the whole
        /// string. "Cancel" leaves all lists null and starts nothing. A null exVal passes the
        /// "Cancel" test and then throws at Split.
        /// </summary>
        public ConversationViewer(List<ConversationFilterValue> lstProp, List<Holiday> lstExceptionDays,
           string exVal, List<AllRecordAccord> lstRecAcc, Nullable<bool> IsInternalFrame)
        {
            InitializeComponent();
            IsInternalFix = IsInternalFrame;
            if ((exVal != "Cancel") && (exVal.Split(new string[] { "[VSS]" }, StringSplitOptions.None).LastOrDefault().Contains("Response Time Report")))
            {
                exceedVal = exVal.Split(new string[] { "[VSS]" }, StringSplitOptions.None).FirstOrDefault();
                lstProps = lstProp;
                lstRecordAccord = lstRecAcc;
                lstAllHolidays = lstExceptionDays;
                ExportReportName = exVal.Split(new string[] { "[VSS]" }, StringSplitOptions.None).LastOrDefault();
                UserReportStatus = "User Report";
                objStatusUpdater = new ProcessStatusUpdater(true);
                // Both handlers are attached before StartProcess is called, so events that
                // StartProcess raises can reach them. The two branches differ only in the stored
                // fields and in the code passed to StartProcess.
                objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E1", null);
            }
            else if (exVal != "Cancel")
            {
                // On this path lstRecordAccord and lstAllHolidays stay null, and ExportReportName
                // is fixed to "Conversation Search".
                exceedVal = exVal;
                lstProps = lstProp;
                ExportReportName = "Conversation Search";
                objStatusUpdater = new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E2", null);
            }
        }
        #endregion

        /// <summary>
        /// Reads the system default proxy. When it has an address, the proxy is given the logged-on
        /// user's default network credentials, and WebRequest.DefaultWebProxy is replaced with a
        /// proxy built from the same address, bypass settings and credentials. The returned object
        /// is the one that was read, with credentials added only when an address was present.
        /// </summary>
        private static WebProxy setProxy()
        {
            WebProxy myProxy = WebProxy.GetDefaultProxy();
            if (myProxy.Address != null)
            {
                myProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new WebProxy(myProxy.Address, myProxy.BypassProxyOnLocal, myProxy.BypassList, myProxy.Credentials);
            }
            return myProxy;
        }
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            // Uri throws on a null, relative or malformed URL, so such input ends in an exception
            // rather than a false result.
            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Has the RemoteCertificateValidationCallback shape. Any error flag, even
        /// RemoteCertificateNameMismatch on its own, gives false.
        /// </summary>
        private static bool CertificateValidationCallBack(
         object sender,
         X509Certificate certificate,
         X509Chain chain,
         SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // In all other cases, return false.
            return false;
        }
        #region GenerateSendAsPermission

        /// <summary>
        /// strParent selects the second phase: "Distributed" expands distribution groups, "Shared"
        /// reads mailbox permissions, and any other value writes only the first batch of rows. The
        /// whole method runs inside a single catch, so a failure at any step is logged and ends the
        /// run.
        /// </summary>
        public void GenerateSendAsUsers(string strParent)
        {
            try
            {
                // GetDBConnection sets this through ref. 0 is OleDb, 1 is SqlClient and 2 is
                // SQLite, and the three branches below run the same queries through each provider.
                // Any other value leaves both tables unfilled.
                short conType = 0;
                DataTable newMailtbl = new DataTable();
                DataTable newGrptbl = new DataTable();
                // strUserSelection is expected to hold "users % groups". A selection without '%'
                // makes the [1] index throw, and the run ends in the outer catch.
                string strUserColl = PgConversationInitial.strUserSelection.Split(new char[] { '%' })[0].Trim();
                string strGrpColl = PgConversationInitial.strUserSelection.Split(new char[] { '%' })[1].Trim();
                // Only the last "[VSS]" segment of the user part is queried. For "a[VSS]b", only
                // "b" is passed as Identity.
                string strUsrColl = strUserColl.Split(new string[] { "[VSS]" }, StringSplitOptions.None).LastOrDefault();
                object Connection = GetDBConnection(ref conType);
                if (conType == 0)
                {
                    OleDbConnection oleDb_conn = (OleDbConnection)Connection;
                    // Each query keeps only the rows whose Session Index equals the table's
                    // maximum, so only the most recent cache session is loaded.
                    using (OleDbCommand oleDb_cmd = new OleDbCommand(
                       "select * from Cache_Analytics_Mailbox where [Session Index] IN (select MAX([Session Index]) from Cache_Analytics_Mailbox)",
                       oleDb_conn))
                    {
                        using (OleDbDataAdapter oleDb_adapt = new OleDbDataAdapter(oleDb_cmd))
                        {
                            oleDb_adapt.Fill(newMailtbl);
                        }
                    }
                    // For report "CON3" the second table is filled from TblSharedMailbox, and for
                    // every other report from Cache_AllGroups. Both later feed the strGrpColl
                    // lookups through newGrptbl.
                    if (MailSuite.Support.Valuestore.ReportName != "CON3")
                        using (OleDbCommand oleDb_cmd = new OleDbCommand(
                        "select * from Cache_AllGroups where [Session Index] IN (select MAX([Session Index]) from Cache_AllGroups)",
                        oleDb_conn))
                        {
                            using (OleDbDataAdapter oleDb_adapt = new OleDbDataAdapter(oleDb_cmd))
                            {
                                oleDb_adapt.Fill(newGrptbl);
                            }
                        }
                    else if (MailSuite.Support.Valuestore.ReportName == "CON3")
                        using (OleDbCommand oleDb_cmd = new OleDbCommand(
                        "select * from TblSharedMailbox where [Session Index] IN (select MAX([Session Index]) from TblSharedMailbox)",
                        oleDb_conn))
                        {
                            using (OleDbDataAdapter oleDb_adapt = new OleDbDataAdapter(oleDb_cmd))
                            {
                                oleDb_adapt.Fill(newGrptbl);
                            }
                        }
                }
                else if (conType == 1)
                {
                    SqlConnection Mssql_conn = (SqlConnection)Connection;
                    using (SqlCommand oleDb_cmd = new SqlCommand(
                    "select * from Cache_Analytics_Mailbox where [Session Index] IN (select MAX([Session Index]) from Cache_Analytics_Mailbox)", Mssql_conn))
                    {
                        using (SqlDataAdapter oleDb_adapt = new SqlDataAdapter(oleDb_cmd))
                        {
                            oleDb_adapt.Fill(newMailtbl);
                        }
                    }
                    if (MailSuite.Support.Valuestore.ReportName != "CON3")
                        using (SqlCommand oleDb_cmd = new SqlCommand(
                        "select * from Cache_AllGroups where [Session Index] IN (select MAX([Session Index]) from Cache_AllGroups)", Mssql_conn))
                        {
                            using (SqlDataAdapter oleDb_adapt1 = new SqlDataAdapter(oleDb_cmd))
                            {
                                oleDb_adapt1.Fill(newGrptbl);
                            }
                        }
                    else if (MailSuite.Support.Valuestore.ReportName == "CON3")
                        using (SqlCommand oleDb_cmd = new SqlCommand(
                        "select * from TblSharedMailbox where [Session Index] IN (select MAX([Session Index]) from TblSharedMailbox)", Mssql_conn))
                        {
                            using (SqlDataAdapter oleDb_adapt1 = new SqlDataAdapter(oleDb_cmd))
                            {
                                oleDb_adapt1.Fill(newGrptbl);
                            }
                        }
                }
                else if (conType == 2)
                {
                    SQLiteConnection sqlite_conn = (SQLiteConnection)Connection;
                    using (SQLiteCommand oleDb_cmd = new SQLiteCommand(
                    "select * from Cache_Analytics_Mailbox where [Session Index] IN (select MAX([Session Index]) from Cache_Analytics_Mailbox)", sqlite_conn))
                    {
                        using (SQLiteDataAdapter oleDb_adapt = new SQLiteDataAdapter(oleDb_cmd))
                        {
                            oleDb_adapt.Fill(newMailtbl);
                        }
                    }
                    if (MailSuite.Support.Valuestore.ReportName != "CON3")
                        using (SQLiteCommand oleDb_cmd = new SQLiteCommand(
                        "select * from Cache_AllGroups where [Session Index] IN (select MAX([Session Index]) from Cache_AllGroups)", sqlite_conn))
                        {
                            using (SQLiteDataAdapter oleDb_adapt = new SQLiteDataAdapter(oleDb_cmd))
                            {
                                oleDb_adapt.Fill(newGrptbl);
                            }
                        }
                    else if (MailSuite.Support.Valuestore.ReportName == "CON3")
                        using (SQLiteCommand oleDb_cmd = new SQLiteCommand(
                        "select * from TblSharedMailbox where [Session Index] IN (select MAX([Session Index]) from TblSharedMailbox)", sqlite_conn))
                        {
                            using (SQLiteDataAdapter oleDb_adapt = new SQLiteDataAdapter(oleDb_cmd))
                            {
                                oleDb_adapt.Fill(newGrptbl);
                            }
                        }
                }
                // An empty cache is rebuilt from Get-Mailbox with session index 1, and the rows
                // land in newMailtbl for the lookups below. This call happens before this method
                // obtains its own runspace further down.
                if (newMailtbl.Rows.Count == 0)
                {
                    GenerateAnayticsMailbox(1, Connection, conType, ref newMailtbl);
                }
                object date1 = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                PowerShell powershell = PowerShell.Create();
                Runspace runspace = GetServiceRunspace();

                PSCommand objcmd = new PSCommand();
                // Lists the recipient permissions of the selected user. ResultSize "unlimited"
                // removes the cmdlet's default result cap.
                objcmd.AddCommand("Get-RecipientPermission");
                objcmd.AddParameter("Identity", strUsrColl);
                objcmd.AddParameter("ResultSize", "unlimited");
                powershell.Commands = objcmd;
                powershell.Runspace = runspace;
                Collection<PSObject> DrList = powershell.Invoke();
                // This schema is shared by every row written to Cache_SendAsUsers by this method
                // and its two helpers.
                DataTable dbTable = new DataTable();
                dbTable.Columns.Add("User Name");
                dbTable.Columns.Add("Mail Address");
                dbTable.Columns.Add("Identity");
                dbTable.Columns.Add("Group Name");
                dbTable.Columns.Add("Relation");
                dbTable.Columns.Add("Notation");
                foreach (PSObject psobj in DrList)
                {
                    try
                    {
                        // Skips the mailbox's own SELF entry and inherited entries, keeping only
                        // explicit grants. IsInherited is compared as text, so only a value that
                        // prints as "false" in any casing passes.
                        if (!psobj.Properties["Trustee"].Value.ToString().Contains("NT AUTHORITY\\SELF") && psobj.Properties["IsInherited"].Value.ToString().ToLower() == "false")
                        {
                            // When no cached mailbox has this trustee address, dr is null and
                            // dr[0] throws. The empty catch then drops that trustee without
                            // logging.
                            DataRow dr = newMailtbl.AsEnumerable().Where(myRow => myRow.Field<string>("E-mail Address") == psobj.Properties["Trustee"].Value.ToString()).FirstOrDefault();
                            DataRow dr1 = dbTable.NewRow();
                            // Positions 0 and 3 are read by index. In a table built by
                            // GenerateAnayticsMailbox these are Display Name and Alias.
                            dr1["User Name"] = dr[0];
                            dr1["Mail Address"] = psobj.Properties["Trustee"].Value;
                            dr1["Identity"] = dr[3];
                            dr1["Group Name"] = psobj.Properties["Identity"].Value;
                            dr1["Relation"] = "Direct";
                            dr1["Notation"] = strParent;
                            dbTable.Rows.Add(dr1);
                            dbTable.AcceptChanges();
                        }
                    }
                    catch (Exception ex) { }
                }
                // The first batch is written before the rows are cleared, so the group phase below
                // starts with an empty table that keeps the same schema.
                WritetoDatabase(Connection, dbTable, "Cache_SendAsUsers");
                dbTable.Rows.Clear();
                if (strParent == "Distributed")
                {
                    // newGrptbl holds Cache_AllGroups or TblSharedMailbox rows depending on
                    // ReportName. Only the Distributed path reads it.
                    GetRecipientPermission(powershell, runspace, strGrpColl, newGrptbl, ref dbTable, newMailtbl);
                }
                else if (strParent == "Shared")
                {
                    GetSharedPermission(powershell, runspace, strGrpColl, ref dbTable, newMailtbl);
                }
                // Written even when the group phase added no rows.
                WritetoDatabase(Connection, dbTable, "Cache_SendAsUsers");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateSendAsUsers - I", ex.Message);
            }
        }

        /// <summary>
        /// Runs Get-DistributionGroup for each "[VSS]" segment of strGrpColl and adds one
        /// Distributed row per send-on-behalf holder found in the mailbox cache. The PowerShell
        /// instance and runspace come from the caller and are reused for every call, including
        /// recursive ones. Group Name records the segment that was queried, so holders of a nested
        /// group are listed under that nested group.
        /// </summary>
        private void GetRecipientPermission(PowerShell powershell, Runspace runspace, string strGrpColl, DataTable newGrptbl, ref DataTable dbTable, DataTable newMailtbl)
        {
            foreach (string strGrp in strGrpColl.Split(new string[] { "[VSS]" }, StringSplitOptions.None))
            {
                PSCommand objcmd = new PSCommand();
                objcmd.AddCommand("Get-DistributionGroup");
                objcmd.AddParameter("Identity", strGrp);
                powershell.Commands = objcmd;
                powershell.Runspace = runspace;
                // With no result, DrList[0] throws inside the try. The error is logged and the
                // loop moves on to the next segment.
                Collection<PSObject> DrList = powershell.Invoke();
                try
                {
                    // Each value of the multi-valued GrantSendOnBehalfTo is taken whole, so a
                    // name that contains spaces stays one entry. A value that matches no
                    // mailbox Identity is treated as part of a group name instead.
                    object behalfValue = DrList[0].Properties["GrantSendOnBehalfTo"].Value;
                    // Unwraps a PSObject so the check below sees the real value. A string counts
                    // as one value rather than a sequence of characters. A null value makes
                    // ToString throw, which is logged below.
                    object behalfBase = behalfValue is PSObject behalfObject ? behalfObject.BaseObject : behalfValue;
                    System.Collections.IEnumerable behalfValues = behalfBase is string ? null : behalfBase as System.Collections.IEnumerable;
                    string[] strSend = behalfValues != null ? behalfValues.Cast<object>().Where(v => v != null && !string.IsNullOrWhiteSpace(v.ToString())).Select(v => v.ToString()).ToArray() : new string[] { behalfValue.ToString() };
                    string strGrpVal1 = string.Empty;
                    foreach (string strVal in strSend)
                    {
                        try
                        {
                            // The lookup here is by Identity, whereas the other lookups in this
                            // class use E-mail Address.
                            DataRow dr = newMailtbl.AsEnumerable().Where(myRow => myRow.Field<string>("Identity") == strVal).FirstOrDefault();
                            DataRow dr1 = dbTable.NewRow();
                            dr1["User Name"] = dr[0];
                            dr1["Mail Address"] = dr["E-mail Address"];
                            dr1["Identity"] = dr[3];
                            dr1["Group Name"] = strGrp;
                            dr1["Relation"] = "Direct";
                            dr1["Notation"] = "Distributed";
                            dbTable.Rows.Add(dr1);
                            dbTable.AcceptChanges();

                        }
                        catch (Exception ex)
                        {
                            // Values that fail the mailbox lookup are gathered here. Consecutive
                            // values join with spaces until the trimmed text matches a Display
                            // Name in the group cache.
                            strGrpVal1 += strVal + " ";
                            try
                            {
                                // FirstOrDefault returns null when nothing matches, so "[VSS]" is
                                // appended only when the text collected since the last marker
                                // matches a group.
                                DataRow dr = (DataRow)newGrptbl.AsEnumerable().Where(myRow => myRow.Field<string>("Display Name") == strGrpVal1.Split(new string[] { "[VSS]" }, StringSplitOptions.None).Last().Trim()).FirstOrDefault();

                                if (dr != null)
                                    strGrpVal1 = strGrpVal1.TrimEnd() + "[VSS]";
                            }
                            catch (Exception ex1) { }
                        }
                    }
                    // Worked case: values "M1", "Sales", "Team", where only M1 is a mailbox
                    // Identity and "Sales Team" is a group Display Name. M1 gets a row. "Sales"
                    // collects as "Sales " and finds no match. "Team" then makes "Sales Team",
                    // which matches and becomes "Sales Team[VSS]". Recursion then queries that
                    // group. A collection made only of the marker is not recursed, and recursion
                    // stops once a pass collects nothing.
                    if (!string.IsNullOrEmpty(strGrpVal1) && strGrpVal1.Trim() != "[VSS]")
                    {
                        GetRecipientPermission(powershell, runspace, strGrpVal1, newGrptbl, ref dbTable, newMailtbl);
                    }
                }
                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRecipientPermission - I", ex.Message); }
            }
        }

        /// <summary>
        /// Fills grdTable with one row per Get-Mailbox result and writes the table to
        /// Cache_Analytics_Mailbox. Columns are added only when the table has none; a table that
        /// already has columns must include every name assigned below. Rows are added to the
        /// caller's table itself, and that table is later used for lookups.
        /// </summary>
        public void GenerateAnayticsMailbox(Int32 sesIDMail, object Connection, short conType, ref DataTable grdTable)
        {
            try
            {
                object date = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

                PowerShell powershell = PowerShell.Create();
                Runspace runspace = GetServiceRunspace();
                try
                {
                    PSCommand objcmd = new PSCommand();
                    objcmd.AddCommand("Get-Mailbox");
                    objcmd.AddParameter("ResultSize", "Unlimited");
                    powershell.Commands = objcmd;
                    powershell.Runspace = runspace;
                    // ResultSize "Unlimited" returns every mailbox instead of the cmdlet's default
                    // page.
                    Collection<PSObject> objList = powershell.Invoke();

                    if (grdTable.Columns.Count == 0)
                    {
                        grdTable.Columns.Add("Display Name");
                        grdTable.Columns.Add("E-mail Address");
                        grdTable.Columns.Add("Distinguished Name");
                        grdTable.Columns.Add("Alias");
                        grdTable.Columns.Add("Identity");
                        grdTable.Columns.Add("ObjectType");
                        grdTable.Columns.Add("Recipient Type");
                        grdTable.Columns.Add("Session Index", typeof(Int32));
                        grdTable.Columns.Add("Current Date", typeof(DateTime));
                        grdTable.Columns.Add("Context Login");
                    }

                    foreach (PSObject psobj in objList)
                    {
                        // Discovery search mailboxes are left out of the cache.
                        if (!psobj.Properties["DisplayName"].Value.ToString().Contains("Discovery Search Mailbox"))
                        {
                            DataRow dr = grdTable.NewRow();
                            dr["Display Name"] = psobj.Properties["DisplayName"].Value.ToString();
                            dr["E-mail Address"] = psobj.Properties["primarysmtpaddress"].Value.ToString();
                            dr["Distinguished Name"] = psobj.Properties["DistinguishedName"].Value.ToString();
                            dr["Alias"] = psobj.Properties["Alias"].Value.ToString();
                            dr["Identity"] = psobj.Properties["Identity"].Value.ToString();
                            // The ObjectType column stores the text of the IsShared property.
                            dr["ObjectType"] = psobj.Properties["IsShared"].Value.ToString();

                            dr["Recipient Type"] = psobj.Properties["RecipientType"].Value.ToString();
                            dr["Session Index"] = sesIDMail;
                            dr["Current Date"] = date;
                            // Every row is stamped with the Windows domain and user running the
                            // process.
                            dr["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                            grdTable.Rows.Add(dr);
                            grdTable.AcceptChanges();
                        }
                    }

                    // Runs only when the whole loop succeeds. Any property read that throws inside
                    // the loop skips this write and is logged below.
                    WritetoDatabase(Connection, grdTable, "Cache_Analytics_Mailbox");
                }

                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                }
                finally
                {
                    try
                    {
                        // When MFA is in use the runspace is left open. The PowerShell instance is
                        // disposed in either case.
                        if (!Valuestore.UseMFA)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        powershell.Dispose();
                        powershell = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
            }
        }
        /// <summary>
        /// Collects the Get-MailboxPermission results for every "[VSS]" segment first, then filters
        /// them. This collection loop sits outside the try, so a failing cmdlet propagates to
        /// GenerateSendAsUsers. There it is logged, and the final write there is skipped.
        /// </summary>
        private void GetSharedPermission(PowerShell powershell, Runspace runspace, string strGrpColl, ref DataTable dbTable, DataTable newMailtbl)
        {
            Collection<PSObject> Mailperlist = new Collection<PSObject>();
            foreach (string strGrp in strGrpColl.Split(new string[] { "[VSS]" }, StringSplitOptions.None))
            {
                PSCommand objcmd = new PSCommand();
                objcmd.AddCommand("Get-MailboxPermission");
                objcmd.AddParameter("Identity", strGrp);
                powershell.Commands = objcmd;
                powershell.Runspace = runspace;
                foreach (PSObject psobjRes in powershell.Invoke())
                    Mailperlist.Add(psobjRes);
            }
            try
            {
                foreach (PSObject psobj in Mailperlist)
                {
                    try
                    {
                        // Uses the same SELF and inheritance filter as the recipient-permission
                        // pass, but on the User property.
                        if (!psobj.Properties["User"].Value.ToString().Contains("NT AUTHORITY\\SELF") && psobj.Properties["IsInherited"].Value.ToString().ToLower() == "false")
                        {
                            // An unmatched User address makes dr null. The resulting exception is
                            // swallowed, so that entry is dropped.
                            DataRow dr = newMailtbl.AsEnumerable().Where(myRow => myRow.Field<string>("E-mail Address") == psobj.Properties["User"].Value.ToString()).FirstOrDefault();
                            DataRow dr1 = dbTable.NewRow();
                            dr1["User Name"] = dr[0];
                            dr1["Mail Address"] = psobj.Properties["User"].Value;
                            dr1["Identity"] = dr[3];
                            dr1["Group Name"] = psobj.Properties["Identity"].Value;
                            dr1["Relation"] = "Direct";
                            // Group Name takes the Identity of the permission entry, so each row
                            // names the mailbox the permission belongs to.
                            dr1["Notation"] = "Shared";
                            dbTable.Rows.Add(dr1);
                            dbTable.AcceptChanges();
                        }
                    }
                    catch (Exception ex) { }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSharedPermission - I", ex.Message);
            }
        }
        #endregion

    }
}
