/*
 * Collects recipients from Exchange Online or Microsoft Graph, stores them in a database table,
 * and then fills the recipients list view of the scheduler form. Collection runs only when
 * recordsTable is empty. It opens a remote PowerShell runspace, either with a stored user name and
 * password or through a cached MFA runspace. It then runs the query that Reports selects, or, when
 * Reports is 2, pages through Graph groups. The results are shaped into a ten-column staging table
 * stamped with the run's start time and the next session index, inserted row by row into tableName
 * over whichever SQL Server, OleDb or SQLite connection Connection is, and read back into
 * recordsTable. The list view is then rebuilt from recordsTable in one of two layouts, with any UI
 * work marshalled through Invoke when the call runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Pelvera.Office.Application.Controls;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Taskman;
using Pelvera.Office.Application.UIControls;
using Pelvera.Office.Application.WindowsManagement;
using Microsoft.Graph;
using MailSuite.Support;
using GraphProperties = MailSuite.Support.GraphProperties;
using Pelvera.Office.Application;
namespace IxneVio
{
    public partial class ExchgScheduler : Form
    {
        /// <summary>
        /// Has no return value and rethrows nothing: every failure is logged and swallowed, so a
        /// caller cannot tell a failed collection from an empty one. When recordsTable already
        /// holds rows, fetching is skipped and only the list view is rebuilt from those rows.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                // An empty recordsTable is the only trigger for contacting the servers. To force a
                // fresh collection, recordsTable has to be emptied before this call.
                if (recordsTable.Rows.Count == 0)
                {
                    this.LoadDialogText();
                    
                    // Staging table for this run only. Its rows are written to the store, and
                    // recordsTable is then reloaded from the store rather than taken from dtbl.
                    DataTable dtbl = new DataTable();
                    // PSCredential takes the password as a SecureString, so the stored plain
                    // password is copied into it one character at a time below.
                    SecureString secureString = new SecureString();
                    // Shared by both group branches and reset to empty for each group before it is
                    // classified.
                    string groupType = string.Empty;
                    GraphProperties.RootObject obj = new GraphProperties.RootObject();
                    #region Exchange Connection Settings
                    // Stays null until one of the two branches assigns it. The finally block
                    // checks for null before closing it.
                    Runspace runspace = null;
                    PSCredential credentialObject = null;
                    // The password path builds a new basic-auth runspace on every call, and the
                    // finally block closes it. The MFA path reuses the runspace cached in
                    // Valuestore.RegularRunspace and leaves it open.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        foreach (var item in MailSuite.Support.Valuestore.Password)
                        {
                            secureString.AppendChar(item);
                        }
                        credentialObject = new PSCredential(MailSuite.Support.Valuestore.UserName, secureString);
                        // Targets the Exchange Online remote PowerShell endpoint with the Exchange
                        // configuration URI and the credential built above.
                        WSManConnectionInfo conn = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentialObject);
                        conn.AuthenticationMechanism = AuthenticationMechanism.Basic;
                        // When getproxy returns true, the connection uses the machine's Internet
                        // Explorer proxy settings; otherwise the default proxy handling applies.
                        if (getproxy())
                        {
                            conn.ProxyAccessType = ProxyAccessType.IEConfig;
                        }
                        // Allows the connection to follow up to four server redirections before it
                        // fails.
                        conn.MaximumConnectionRedirectionCount = 4;
                        runspace = RunspaceFactory.CreateRunspace(conn);
                        // Open blocks until the session is established. It throws on a bad
                        // password or an unreachable endpoint, and that exception is outside the
                        // inner try, so it reaches the outermost catch and the list view is not
                        // rebuilt.
                        runspace.Open();
                    }
                    else
                    {
                        // Passed by reference to ConnectToMFA, which may fill it in; it starts
                        // empty for each call.
                        string Token = string.Empty;
                        // The first MFA call connects and caches the runspace in Valuestore so
                        // that later calls, and other code reading RegularRunspace, share one
                        // session.
                        if (MailSuite.Support.Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref Token, out runspace, "");
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }              
                        else
                        {
                            runspace = MailSuite.Support.Valuestore.RegularRunspace;
                            // A cached runspace may have been closed earlier. A closed runspace
                            // cannot be reopened, so a new one is connected and cached instead.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref Token, out runspace, "");
                                MailSuite.Support.Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                    #endregion
                    // Captured once before the query runs, so every row of one run and the
                    // collection-time label carry the same moment, even when the query takes
                    // minutes.
                    DateTime _starttime = DateTime.Now;
                    // Filled only when Reports is 2. The other reports leave it empty.
                    List<Microsoft.Graph.Group> AdGroupColl = new List<Microsoft.Graph.Group>();
                    // Remains null when Reports is 2 or outside 0 to 6. The finally block disposes
                    // it only when it was created.
                    PowerShell powerShellInstance = null;
                    try
                    {
                        #region PowerShell Operations
                        // Only builds the command; it is run later, after the staging columns
                        // exist. Reports 0, 1, 3 and 4 use Get-Mailbox, Get-MailUser,
                        // Get-MailContact and Get-MailPublicFolder. Reports 5 and 6 filter
                        // Get-Mailbox to room and shared mailboxes. Reports 2 reads groups from
                        // Graph instead of PowerShell.
                        if (Reports == 0) //Mailbox Users
                        {
                            powerShellInstance = PowerShell.Create().AddCommand("Get-Mailbox");
                            // With an unlimited result size the cmdlet returns every matching
                            // recipient instead of stopping at its default limit.
                            powerShellInstance.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 1) //Mail Users
                        {
                            powerShellInstance = PowerShell.Create().AddCommand("Get-MailUser");
                            powerShellInstance.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 2) //Groups
                        {
                            // The Graph client acts with the application identity of TenantId and
                            // ApplicationId. Result blocks this thread until the first page
                            // arrives, and a failure surfaces as an exception caught by the
                            // handler after the inner try.
                            var groupsPage = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;

                            // Set true only when another page was fetched, which keeps the loop
                            // running for one more pass.
                            bool groupexist = false;
                            // Each pass copies the current page into AdGroupColl and then follows
                            // NextPageRequest. If the groups come back in three pages, the loop
                            // runs three times and stops because the third page has no next
                            // request.
                            do
                            {
                                groupexist = false;
                                foreach (Microsoft.Graph.Group item in groupsPage.CurrentPage.ToList())
                                {
                                    AdGroupColl.Add(item);
                                }
                                if (groupsPage.NextPageRequest != null)
                                {
                                    groupsPage = groupsPage.NextPageRequest.GetAsync().Result;
                                    groupexist = true;
                                }
                            }
                            while (groupexist);
                           
                        }
                        else if (Reports == 3) //Contact
                        {
                            powerShellInstance = PowerShell.Create().AddCommand("Get-MailContact");
                            powerShellInstance.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 4) //Public folder
                        {
                            powerShellInstance = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            powerShellInstance.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 5) // Room Mailbox
                        {
                            powerShellInstance = PowerShell.Create().AddCommand("Get-Mailbox");
                            powerShellInstance.AddParameter("-RecipientTypeDetails", "RoomMailbox");
                            powerShellInstance.AddParameter("-ResultSize", "unlimited");
                            powerShellInstance.Runspace = runspace;
                        }
                        else if (Reports == 6) //Shared Mailbox
                        {
                            powerShellInstance = PowerShell.Create().AddCommand("Get-Mailbox");
                            powerShellInstance.AddParameter("-RecipientTypeDetails", "SharedMailbox");
                            powerShellInstance.AddParameter("-ResultSize", "unlimited");
                        }
                        #endregion
                        // Called before any row is built, because every row stores sessionIndex +
                        // 1 as its session number.
                        GetSessionIndex(tableName, Connection);

                        //columns of data table

                        dtbl.Columns.Add("Display Name");
                        dtbl.Columns.Add("E-mail Address");
                        dtbl.Columns.Add("Distinguished Name");
                        dtbl.Columns.Add("Alias");
                        dtbl.Columns.Add("Identity");
                        dtbl.Columns.Add("ObjectType");
                        dtbl.Columns.Add("Recipient Type");
                        dtbl.Columns.Add("Session Index");
                        dtbl.Columns.Add("Current Date");
                        dtbl.Columns.Add("Context Login");
                        

                        // Every PowerShell-backed report takes this branch: Reports 0, 1, 3, 4, 5
                        // and 6, that is, all values from 0 to 6 except 2.
                        if ((Reports == 0) || (Reports == 3) || (Reports == 4) || (Reports == 5) || (Reports == 6) || (Reports == 1))
                        {
                            #region Exchange Management Sessiion
                            // Binds the command to the Exchange session opened above, so the
                            // cmdlets run remotely rather than in a local runspace.
                            powerShellInstance.Runspace = runspace;
                            // Invoke runs the cmdlet to completion and returns the whole
                            // collection before the loop starts. A cancellation request only stops
                            // further rows from being staged; the rows staged before it are still
                            // written to the store below.
                            foreach (PSObject outputItem in powerShellInstance.Invoke())
                            {
                                #region DataInsertion
                                // backgroundWorker1's CancellationPending is checked for each
                                // item, so after cancellation the loop keeps iterating but adds
                                // nothing more.
                                if (this.backgroundWorker1.CancellationPending == false)
                                {
                                    DataRow dr = dtbl.NewRow();
                                    // Each value is read through the property's Value and
                                    // ToString, so a property that is absent or null throws. That
                                    // exception leaves the loop, is logged by the handler after
                                    // the inner try, and nothing from this run is stored.
                                    dr["Display Name"] = ((System.Management.Automation.PSMemberInfo)outputItem.Properties["DisplayName"]).Value.ToString();
                                 
                                    // PowerShell property lookup ignores case, so the lowercase
                                    // name still matches the PrimarySmtpAddress property that the
                                    // cmdlet returns.
                                    dr["E-mail Address"] = ((System.Management.Automation.PSMemberInfo)outputItem.Properties["primarysmtpaddress"]).Value.ToString();                               
                                    dr["Distinguished Name"] = ((System.Management.Automation.PSMemberInfo)outputItem.Properties["DistinguishedName"]).Value.ToString();

                                    dr["Alias"] = ((System.Management.Automation.PSMemberInfo)outputItem.Properties["Alias"]).Value.ToString();
                                    dr["Identity"] = ((System.Management.Automation.PSMemberInfo)outputItem.Properties["Identity"]).Value.ToString();
                                    // Every PowerShell recipient is marked "user" whatever cmdlet
                                    // produced it. The empty Recipient Type is turned into a
                                    // database null when the row is inserted.
                                    dr["ObjectType"] = "user";
                                    dr["Recipient Type"] = "";
                                    dr["Session Index"] = sessionIndex + 1;
                                    // The start time is first formatted with the invariant culture
                                    // as two-digit month, day, four-digit year and 24-hour time.
                                    // ConvertValueToDbtype then receives it with the target type
                                    // name, and its result is kept in the string column.
                                    dr["Current Date"] = this.ConvertValueToDbtype(_starttime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // Records the Windows account that ran the collection, as
                                    // domain, backslash, user name.
                                    dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;

                                    dtbl.Rows.Add(dr);
                                    dtbl.AcceptChanges();
                                }
                                #endregion
                            }
                            #endregion
                        }
                        else if (Reports == 2)
                        {
                            #region GraphData
                            // Walks every group gathered from all Graph pages. Which groups become
                            // rows depends on the selected tree node.
                            foreach (Microsoft.Graph.Group AdGroupCollection in AdGroupColl)
                            {
                                #region DataInsertion
                                #region Group
                                // For most report nodes every mail-enabled group becomes a row
                                // with its Identity. For the nodes Inbound Mails, Outbound Mails
                                // and Top 10 Users Mail Activity, the else branch keeps only
                                // distribution groups and leaves Identity unset.
                                if (!((treeScheduleReports.SelectedNode.Text == "Inbound Mails") || (treeScheduleReports.SelectedNode.Text == "Outbound Mails") || (treeScheduleReports.SelectedNode.Text == "Top 10 Users Mail Activity")))
                                {
                                    // Groups whose Mail is null or an empty string are skipped.
                                    if (!string.IsNullOrEmpty(AdGroupCollection.Mail))
                                    {
                                        string groupId = AdGroupCollection.Id;
                                        string groupname = AdGroupCollection.DisplayName;
                                        string myMail = AdGroupCollection.Mail;
                                        groupType = string.Empty;
                                        // The checks run in order. A group whose GroupTypes
                                        // contains Unified is office365groups even if it is also
                                        // security-enabled. Otherwise SecurityEnabled true gives
                                        // securitygroup, and false or null gives
                                        // distributiongroups. GroupTypes is enumerated directly,
                                        // so a null collection throws.
                                        if (((AdGroupCollection.GroupTypes).ToList().Count > 0) && (AdGroupCollection.GroupTypes).Contains("Unified"))
                                        {
                                            groupType = "office365groups";
                                        }
                                        else if (AdGroupCollection.SecurityEnabled == true)
                                        {
                                            groupType = "securitygroup";
                                        }
                                        else
                                        {
                                            groupType = "distributiongroups";
                                        }
                                        // A missing timestamp gives the default value here.
                                        // Neither value is written to the row.
                                        var groupCreateTime = AdGroupCollection.CreatedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
                                        var groupReceivedTime = AdGroupCollection.RenewedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
                                        
                                        // Columns not set here, such as Distinguished Name, Alias,
                                        // Recipient Type and Context Login, stay empty in the row
                                        // and go to the store as database nulls.
                                        DataRow dr = dtbl.NewRow();
                                        dr["Display Name"] = (groupname);
                                        dr["E-mail Address"] = (myMail);                             
                                        dr["ObjectType"] = (groupType);
                                        dr["Identity"] = (groupId);
                                        dr["Session Index"] = sessionIndex + 1;
                                        dr["Current Date"] = this.ConvertValueToDbtype(_starttime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                                        dtbl.Rows.Add(dr);
                                        dtbl.AcceptChanges();
                                    }
                                }
                                #endregion
                                #region Conversation History
                                else
                                {
                                    // The same mail filter and classification as the group branch
                                    // above, applied for the three conversation-history nodes.
                                    if (!string.IsNullOrEmpty(AdGroupCollection.Mail))
                                    {
                                        string groupname = AdGroupCollection.DisplayName;
                                        string myMail = AdGroupCollection.Mail;
                                        groupType = string.Empty;
                                        if (((AdGroupCollection.GroupTypes).ToList().Count > 0) && (AdGroupCollection.GroupTypes).Contains("Unified"))
                                        {
                                            groupType = "office365groups";
                                        }
                                        else if (AdGroupCollection.SecurityEnabled == true)
                                        {
                                            groupType = "securitygroup";
                                        }
                                        else
                                        {
                                            groupType = "distributiongroups";
                                        }
                                        var groupCreateTime = AdGroupCollection.CreatedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
                                        var groupReceivedTime = AdGroupCollection.RenewedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
                                        // Only groups that are neither Unified nor
                                        // security-enabled reach the store in this branch. Office
                                        // 365 and security groups are dropped.
                                        if (groupType == "distributiongroups")
                                        {
                                            DataRow dr = dtbl.NewRow();
                                            dr["Display Name"] = (groupname);
                                            dr["E-mail Address"] = (myMail);
                                            dr["ObjectType"] = (groupType);
                                            dr["Session Index"] = sessionIndex + 1;
                                            dr["Current Date"] = this.ConvertValueToDbtype(_starttime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                                            dtbl.Rows.Add(dr);
                                            dtbl.AcceptChanges(); 
                                        }
                                    }
                                }
                                #endregion
                                #endregion
                            }
                            #endregion
                        }

                        // With no staged rows, the store is not touched and recordsTable stays
                        // empty, so the next call collects again. Only the collection-time label
                        // is updated.
                        if (dtbl.Rows.Count > 0)
                        {
                            #region Insert or Update
                            try
                            {
                                // Runs before any insert on the chosen connection.
                                this.LoadExistingData();
                                // The provider is chosen from the lowercased text of the
                                // connection's ToString, which names its type. Anything that is
                                // neither SQL Server nor OleDb is cast to SQLiteConnection, and a
                                // failed cast is logged by the catch below this block.
                                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                                {
                                    #region Sql transfer
                                    SqlConnection myConnection = (SqlConnection)Connection;
                                    try
                                    {
                                        // An exception from Open is ignored, so an already-open
                                        // connection carries on. A connection that truly failed to
                                        // open shows up as one logged error per row in the loop
                                        // below.
                                        myConnection.Open();
                                    }
                                    catch
                                    {
                                    }
                                    // Each row is sent as its own INSERT with no transaction. A
                                    // failing row is logged and skipped, so a run can leave only
                                    // some of its rows in the table.
                                    foreach (DataRow rows in dtbl.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder blder = new StringBuilder();
                                            // The table name and each column name are wrapped in
                                            // square brackets so that names containing spaces,
                                            // such as Display Name, are accepted.
                                            blder.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                            blder.Append("(");
                                            foreach (DataColumn col in dtbl.Columns)
                                            {
                                                try
                                                {
                                                    blder.Append(string.Format("[{0}], ", col.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                                }
                                            }
                                            // Removes only the comma of the trailing ", "
                                            // separator. For example, "[Context Login], " becomes
                                            // "[Context Login] " before the closing parenthesis is
                                            // appended.
                                            blder.Remove(blder.Length - 2, 1);
                                            blder.Append(")");
                                            blder.Append(" VALUES (");
                                            List<object> values = new List<object>();
                                            foreach (DataColumn col in dtbl.Columns)
                                            {
                                                // A database null and an empty string both read as
                                                // "" here and are both sent as DBNull.Value, so an
                                                // empty string is never stored as empty text.
                                                string strvalue = rows[col.ColumnName].ToString();
                                                if (strvalue == "")
                                                {
                                                    strvalue = null;
                                                }
                                                // The placeholder number is taken from values.Count
                                                // before the value is added, so the nth column gets
                                                // @p(n) and the parameter added at the same index
                                                // below. With the ten staging columns this gives @p0
                                                // to @p9.
                                                blder.Append(string.Format("@p{0}, ", values.Count));
                                                values.Add(strvalue == null ? (object)DBNull.Value : strvalue);
                                            }
                                            blder.Remove(blder.Length - 2, 1);
                                            string queryString = blder.Append(")").ToString();
                                            // Collapses doubled brackets that appear when a name
                                            // already carried its own. For example, a tableName of
                                            // "[Recipients]" first yields "[[Recipients]]" and
                                            // ends up as "[Recipients]".
                                            if (queryString.ToLower().Contains("[["))
                                            {
                                                queryString = queryString.Replace("[[", "[");
                                            }
                                            if (queryString.ToLower().Contains("]]"))
                                            {
                                                queryString = queryString.Replace("]]", "]");
                                            }
                                            SqlCommand objcmd = new SqlCommand(queryString, myConnection);
                                            for (int i = 0; i < values.Count; i++)
                                            {
                                                // Parameter names match the placeholders by index,
                                                // and each value goes in as a string or
                                                // DBNull.Value.
                                                objcmd.Parameters.AddWithValue("@p" + i, values[i]);
                                            }
                                            objcmd.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "PerformSelectedOperation_Update", ex.Message);
                                        }
                                    }

                                    // recordsTable is replaced by what the dbo copy of the table
                                    // returns, and that is what the list view below shows.
                                    this.recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), myConnection, "");
                                    #endregion
                                }
                                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                                {
                                    #region OleDb transfer
                                    // Same row-by-row insert as the SQL Server branch, built for
                                    // an OleDb connection.
                                    OleDbConnection myConnection = (OleDbConnection)Connection;
                                    try
                                    {
                                        myConnection.Open();
                                    }
                                    catch
                                    {
                                    }
                                    foreach (DataRow rows in dtbl.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder blder = new StringBuilder();
                                            blder.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                            blder.Append("(");
                                            foreach (DataColumn col in dtbl.Columns)
                                            {
                                                try
                                                {
                                                    blder.Append(string.Format("[{0}], ", col.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                                }
                                            }
                                            blder.Remove(blder.Length - 2, 1);
                                            blder.Append(")");
                                            blder.Append(" VALUES (");
                                            List<object> values = new List<object>();
                                            foreach (DataColumn col in dtbl.Columns)
                                            {
                                                string strvalue = rows[col.ColumnName].ToString();
                                                if (strvalue == "")
                                                {
                                                    strvalue = null;
                                                }
                                                // OleDb binds "?" markers by position, so the names
                                                // given to the parameters further down act only as
                                                // labels, and values must stay in the same order as
                                                // the column list.
                                                blder.Append("?, ");
                                                values.Add(strvalue == null ? (object)DBNull.Value : strvalue);
                                            }
                                            blder.Remove(blder.Length - 2, 1);
                                            string queryString = blder.Append(")").ToString();
                                            if (queryString.ToLower().Contains("[["))
                                            {
                                                queryString = queryString.Replace("[[", "[");
                                            }
                                            if (queryString.ToLower().Contains("]]"))
                                            {
                                                queryString = queryString.Replace("]]", "]");
                                            }
                                            OleDbCommand objcmd = new OleDbCommand(queryString, myConnection);
                                            for (int i = 0; i < values.Count; i++)
                                            {
                                                objcmd.Parameters.AddWithValue("@p" + i, values[i]);
                                            }
                                            objcmd.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                        }
                                    }

                                    // Reloads recordsTable from the OleDb table after the inserts.
                                    this.recordsTable = getRecordsFromMdb(tableName, myConnection, "");
                                    #endregion
                                }
                                else
                                {
                                    #region SQLite transfer
                                    // Fallback for every connection not matched above. It uses the
                                    // same named placeholders as the SQL Server branch.
                                    SQLiteConnection myConnection = (SQLiteConnection)Connection;

                                    try
                                    {
                                        myConnection.Open();
                                    }
                                    catch
                                    {
                                    }
                                    foreach (DataRow rows in dtbl.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder blder = new StringBuilder();
                                            blder.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                            blder.Append("(");
                                            foreach (DataColumn col in dtbl.Columns)
                                            {
                                                try
                                                {
                                                    blder.Append(string.Format("[{0}], ", col.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                                }
                                            }
                                            blder.Remove(blder.Length - 2, 1);
                                            blder.Append(")");
                                            blder.Append(" VALUES (");
                                            List<object> values = new List<object>();
                                            foreach (DataColumn col in dtbl.Columns)
                                            {
                                                string strvalue = rows[col.ColumnName].ToString();
                                                if (strvalue == "")
                                                {
                                                    strvalue = null;
                                                }
                                                blder.Append(string.Format("@p{0}, ", values.Count));
                                                values.Add(strvalue == null ? (object)DBNull.Value : strvalue);
                                            }
                                            blder.Remove(blder.Length - 2, 1);
                                            string queryString = blder.Append(")").ToString();
                                            if (queryString.ToLower().Contains("[["))
                                            {
                                                queryString = queryString.Replace("[[", "[");
                                            }
                                            if (queryString.ToLower().Contains("]]"))
                                            {
                                                queryString = queryString.Replace("]]", "]");
                                            }
                                            SQLiteCommand objcmd = new SQLiteCommand(queryString, myConnection);
                                            for (int i = 0; i < values.Count; i++)
                                            {
                                                objcmd.Parameters.AddWithValue("@p" + i, values[i]);
                                            }
                                            objcmd.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "PerformSelectedOperation_Update", ex.Message);
                                        }
                                    }

                                    // Reloads recordsTable from the bracketed table name, without
                                    // a schema prefix.
                                    this.recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), myConnection, "");
                                    #endregion
                                }

                                // Stores the start time of the run, not its end. It is reached
                                // only if the store steps above did not throw outside their
                                // per-row handlers.
                                dateCollectionTime = _starttime;
                                // Invoke waits until the UI thread has set the label, so the text
                                // is in place before the method continues.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(delegate()
                                    {
                                        lblDataCollectionTime.Text = dateCollectionTime.ToString();
                                    }));
                                }
                                else
                                {
                                    lblDataCollectionTime.Text = dateCollectionTime.ToString();
                                } 
                            
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "PerformSelectedOperation_Update", ex.Message);
                            }

                        }
                        else
                        {
                            // Even when no rows were collected, the label shows when this
                            // collection was attempted.
                            dateCollectionTime = _starttime;
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate()
                                {
                                    lblDataCollectionTime.Text = dateCollectionTime.ToString();
                                }));
                            }
                            else
                            {
                                lblDataCollectionTime.Text = dateCollectionTime.ToString();
                            }                        
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateRecipients", ex.Message);
                    }
                    finally
                    {
                        try
                        {
                            #region Closing Resources
                            // Only the basic-auth runspace created in this call is closed. The
                            // cached MFA runspace stays open for reuse, which is why the connect
                            // step checks it for the Closed state.
                            if (!MailSuite.Support.Valuestore.UseMFA && runspace != null)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }
                            #endregion
                            // Disposes the PowerShell command when one was created, which is for
                            // every report except 2.
                            if (powerShellInstance != null)
                            {
                                powerShellInstance.Dispose();
                                powerShellInstance = null;
                                credentialObject = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateRecipients", ex.Message);
                        }
                    }
                }
                #region DataView
                // The list is cleared before rebuilding, marshalled to the UI thread when the
                // call runs off it.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        this.RecipientsListview.Items.Clear();
                    }));
                }
                else
                {
                    this.RecipientsListview.Items.Clear();
                }
                // The parent node of the selected report picks the layout. The listed traffic and
                // size report families get four columns with manager and department and rebuild
                // TrafficUsers; every other report gets a two-column list.
                if (treeScheduleReports.SelectedNode.Parent.Name == "lstMailVolumeReport" ||
                    treeScheduleReports.SelectedNode.Parent.Name == "lstMailSizeReport" ||
                    treeScheduleReports.SelectedNode.Parent.Name == "lstMailAttachmentReports" ||
                    treeScheduleReports.SelectedNode.Parent.Name == "mailitem1" ||
                    treeScheduleReports.SelectedNode.Parent.Name == "mailbox1" ||
                    treeScheduleReports.SelectedNode.Parent.Name == "ConvRep")
                {
                    // TrafficUsers is rebuilt from scratch on each call, with one entry for each
                    // row of recordsTable that is processed without an exception.
                    TrafficUsers.Clear();
                    FetchUsers userFetcher = new FetchUsers();
                    // userInfoColl is static, so the user directory is fetched only while it is
                    // empty and is then shared by later calls.
                    if (FetchUsers.userInfoColl.Count == 0)
                        userFetcher.GetAvailableUsers();
                    // The token is obtained once and reused for the manager lookup of every row.
                    string token = MailSuite.Support.Common.GetAuthResult();
                    this.RecipientsListview.Columns.Clear();
                    this.RecipientsListview.Columns.Add("Display Name", 158);
                    this.RecipientsListview.Columns.Add("Email Address", 158);
                    this.RecipientsListview.Columns.Add("Manager", 158);
                    this.RecipientsListview.Columns.Add("Department", 158);
                    foreach (DataRow drRow in recordsTable.Rows)
                    {
                        try
                        {
                            UsersToAdd usersToAdd = new UsersToAdd();
                            // lstitem is a field. Because Invoke is synchronous, the delegate adds
                            // the item built in this pass before the next pass replaces it.
                            lstitem = new ListViewItem(drRow[0].ToString());
                            lstitem.Name = drRow[0].ToString();
                            usersToAdd.DisplayName = drRow[0].ToString();
                            lstitem.SubItems.Add(drRow[1].ToString());
                            usersToAdd.MailAddress = drRow[1].ToString();
                            // Looks up the manager by e-mail address, one call per recipient row.
                            string mgr = GetManagerName(drRow[1].ToString(), token);
                            lstitem.SubItems.Add(mgr);
                            // A recipient with no manager is stored with an empty string rather
                            // than null.
                            if (mgr != null)
                                usersToAdd.Manager = mgr;
                            else
                                usersToAdd.Manager = string.Empty;

                            // Departments are matched by display name alone. When two users share
                            // a name, the first match in userInfoColl supplies the department.
                            var users = from userInfoDept in FetchUsers.userInfoColl.Cast<MailSuite.Support.UsersInformation>()
                                        where userInfoDept.DisplayName.ToString() == drRow[0].ToString()
                                        select (object)userInfoDept.Department;

                            // No matching user, or a match with no department, leaves the
                            // Department column and the stored value empty.
                            if (users.ToList().Count > 0)
                            {
                                if (users.ToList()[0] == null)
                                {
                                    lstitem.SubItems.Add(string.Empty);
                                    usersToAdd.Department = string.Empty;
                                }

                                else
                                {
                                    lstitem.SubItems.Add(users.ToList()[0].ToString());
                                    usersToAdd.Department = users.ToList()[0].ToString();
                                }
                            }
                            else
                            {
                                lstitem.SubItems.Add(string.Empty);
                                usersToAdd.Department = string.Empty;
                            }                           
                            this.TrafficUsers.Add(usersToAdd);
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate()
                                {
                                    this.RecipientsListview.Items.Add(lstitem);
                                }));
                            }
                            else
                            {
                                this.RecipientsListview.Items.Add(lstitem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and skipped. If the failure comes before
                            // TrafficUsers.Add, that recipient is missing from TrafficUsers as
                            // well.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog()", "enumeraterecipients", ex.Message);
                        }
                    }
                }
                else
                {
                    // Only two visible columns are created, so subitems beyond the e-mail address
                    // are attached to each item but not displayed.
                    this.RecipientsListview.Columns.Clear();
                    this.RecipientsListview.Columns.Add("Display Name", 277);
                    this.RecipientsListview.Columns.Add("Email Address", 356);

                    foreach (DataRow drRow in recordsTable.Rows)
                    {
                        try
                        {
                            lstitem = new ListViewItem(drRow[0].ToString());
                            lstitem.Name = drRow[0].ToString();
                            lstitem.SubItems.Add(drRow[1].ToString());
                            // Indexes 4, 5 and 8 follow the staging layout's Identity, ObjectType
                            // and Current Date, which relies on recordsTable having its columns in
                            // that order.
                            lstitem.SubItems.Add(drRow[4].ToString());
                            lstitem.SubItems.Add(drRow[5].ToString());
                            lstitem.SubItems.Add(drRow[8].ToString());
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate()
                                {
                                    this.RecipientsListview.Items.Add(lstitem);
                                }));
                            }
                            else
                            {
                                this.RecipientsListview.Items.Add(lstitem);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog()", "enumeraterecipients", ex.Message);
                        }
                    }
                }                
                #endregion
            }
            catch (Exception ex)
            {
                // Catches anything not handled inside, including a failure to open the Exchange
                // session. In that case the list view is not rebuilt.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "generatedata", ex.Message);
            }
        }

    }

}
