/*
 * Collects Active Directory group policy reports over remote PowerShell and stores them in a local
 * report table. CollectData records the policy list and the target-to-type map, then opens a
 * status dialog that names CollectReport as its callback and can raise a cancel event.
 * CollectReport picks one of two collectors by ReportName and closes the dialog afterwards. Each
 * collector reads saved server settings and credentials through GetServerDetails, opens a WinRM
 * runspace to the directory server, loads the table named after ReportName, fills rows from cmdlet
 * output and writes the table back. Cancellation is a shared flag checked between steps, and an
 * early return skips the save.
 */
using O365Planning.Common;
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using Pelvera.Office.Application.Logging;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace GroupPolicyReports
{
    /// <summary>
    /// Holds one report run: the report name picks the collector, DBName and ReportName pick the
    /// table, and SelectedServerFQDN picks the saved server settings.
    /// </summary>
    class GroupPolicyReport
    {
         
        public string ReportName { get; set; }
        public string ReportText { get; set; }
        
        public string SelectedServerFQDN { get; set; }
        public string CategoryName { get; set; }
        public string CategoryText { get; set; }
     
       

        /// <summary>
        /// Filled by GetServerDetails through ref arguments before each collector connects.
        /// </summary>
        public string SelectedExchangeServer = string.Empty;
        public string SelectedExchangeUserName = string.Empty;
        
        public string SelectedExchangeVersion = string.Empty;
        public string SelectedDirectoryServer = string.Empty;
        public string SelectedDirectoryUserName = string.Empty;
       
        /// <summary>
        /// Plain-text passwords filled by GetServerDetails; the directory password is later copied
        /// into a SecureString for the remote connection.
        /// </summary>
        string strDirectoryPassword = string.Empty;
        
        string strExchangePassword = string.Empty;
        /// <summary>
        /// 5985 is the standard WinRM HTTP port, matching the non-SSL connection built by both
        /// collectors.
        /// </summary>
        int intWinRMPort = 5985;
        /// <summary>
        /// Set by CancelCollection when the dialog raises its cancel event; both collectors check
        /// it before connecting and inside their result loops.
        /// </summary>
        bool blnCancelled;
        /// <summary>
        /// When false, each collector reports a connecting step to the dialog before it starts.
        /// </summary>
        bool blnSynchronousMode;
        /// <summary>
        /// Set by CollectData; the permission collector loops over this list and the dictionary's
        /// keys and values, so that report needs both to be non-null.
        /// </summary>
        List<string> policygpo1;
        Dictionary<string, string> gpousersgroup1;

        /// <summary>
        /// Shared by both collectors: loaded from the database, extended with new rows and saved
        /// back under ReportName.
        /// </summary>
        DataTable dtReport = new DataTable();
        public O365Planning.Common.StatusUpdater objStatusUpdater = new O365Planning.Common.StatusUpdater();
        /// <summary>
        /// Each collector appends its title to this prefix, for example "Processing List Of
        /// Policies".
        /// </summary>
        public string strOverAllDesc = "Processing ";
        public string ApplicationDBPath = MailSuite.Support.Product.DocumentPathFolder + @"\DB";
    public string DBName { get; set; }
    public string policyname = string.Empty;
        public bool IsSchedule { get; set; }
       
       /// <summary>
       /// Module name passed with every error log entry from this class.
       /// </summary>
       string strModuleName = "Group_Policy";
        

        #region Reports

        

        #region Collect_Group_Policies
        /// <summary>
        /// Entry point for a run; the optional lists are only read by the permission collector.
        /// </summary>
        public void CollectData(List<string> getpolicy = null, Dictionary<string, string> getgpousergrptype = null)
        {
           
            policygpo1 = getpolicy;
            gpousersgroup1 = getgpousergrptype;
            // A new updater is built per call, so the cancel handler is attached once to each
            // dialog.
            objStatusUpdater = new O365Planning.Common.StatusUpdater();
            objStatusUpdater.OnCancelClicked += new O365Planning.Common.StatusUpdater.OnCancelClickedEventHandler(CancelCollection);

            O365Planning.Common.StatusUpdaterInfo objStatusUpdaterInfo = new O365Planning.Common.StatusUpdaterInfo();
            objStatusUpdaterInfo.DataCollectorObject = this;
            // The dialog is given this object and the method name CollectReport as the work to run
            // under it.
            objStatusUpdaterInfo.CallBackProcedureName = "CollectReport";
            objStatusUpdaterInfo.StatusUpdaterType = O365Planning.Common.Common.StatusUpdaterTypeEnum.ProcessCompletionStatus;
            objStatusUpdaterInfo.IsCancelButtonNeeded = true;
            objStatusUpdaterInfo.ISSynchronousMode = blnSynchronousMode;
            objStatusUpdater.StatusUpdaterInfo = objStatusUpdaterInfo;
           
           
            objStatusUpdater.ShowDialog();
        }
        /// <summary>
        /// Runs the chosen collector, logs any exception that escapes it, and in every case closes
        /// the dialog and clears the field.
        /// </summary>
        public void CollectReport()
        {
            try
            {

                // Exact, case-sensitive match; any other ReportName collects nothing but still
                // closes the dialog.
                if (ReportName == "ListofGroupPolicy")
                {
                    CollectGroupPolicies();
                }
                else if (ReportName == "GrouppolicyPermission")
                {
                    CollectGroupPolicyPermissions();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "CollectGroupPolicyReport", ex.Message);
            }
            finally
            {
                if (objStatusUpdater != null)
                {
                    objStatusUpdater.CloseDialog();
                    objStatusUpdater = null;
                }
            }
        }

        
        /// <summary>
        /// Lists every GPO in the directory server's domain and appends one row per GPO with its
        /// name, domain, owner, times and status.
        /// </summary>
        private void CollectGroupPolicies()
        {
            strOverAllDesc += "List Of Policies";

            O365Planning.Collection.DataBaseTables objDB = new O365Planning.Collection.DataBaseTables();




            Runspace objRunspace = null;
            int count = 0;

            try
            {
                // Progress goes to the dialog only when not in synchronous mode; a failure here is
                // caught by the outermost handler.
                if (!blnSynchronousMode)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", count);
                }

                try
                {
                    try
                    {
                        // Checked before any connection, so a cancel during setup skips connecting
                        // and saving; the finally block still runs with no runspace to release.
                        if (blnCancelled) return;
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref strExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref strDirectoryPassword);

                        // PSCredential takes a SecureString, so the stored password is copied into
                        // one character by character.
                        System.Security.SecureString passWord = new System.Security.SecureString();
                        foreach (char c in strDirectoryPassword)
                        {
                            passWord.AppendChar(c);
                        }
                        string schemaURI = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";
                        PSCredential credential = new PSCredential(SelectedDirectoryUserName, passWord);

                        // No SSL, the WinRM port, the /wsman path and the standard PowerShell
                        // shell schema on the directory server.
                        var connectInfo = new WSManConnectionInfo(false, SelectedDirectoryServer, intWinRMPort, "/wsman", schemaURI, credential);
                        objRunspace = RunspaceFactory.CreateRunspace(connectInfo);
                        connectInfo.AuthenticationMechanism = AuthenticationMechanism.Negotiate;

                        objRunspace.Open();

                        // Tracks the row just added; this matches Rows[rowIndex] only while the
                        // loaded table starts with no rows.
                        int rowIndex = 0;


                        // Loads the current contents of the table named after ReportName so the
                        // save can write back through the same query.
                        objDB.GetResultedTable(DBName, "Select * from " + ReportName, ref dtReport);
                        using (PowerShell PowerShellInstance = PowerShell.Create())
                        {
                            PowerShellInstance.Runspace = objRunspace;

                            PSCommand psCommand = new PSCommand();
                            // Get-GPO -All returns every GPO; the Domain parameter takes the
                            // directory server value from the settings.
                            psCommand.AddCommand("get-Gpo");
                            psCommand.AddParameter("all");
                            psCommand.AddParameter("Domain", SelectedDirectoryServer);
                            PowerShellInstance.Commands = psCommand;

                            foreach (PSObject outputItem in PowerShellInstance.Invoke())
                            {
                                // A blank row is added first and then filled in place through
                                // rowIndex.
                                dtReport.Rows.Add();


                                // A member with a null value makes ToString throw; the inner catch
                                // logs it and the table is not saved.
                                string policynamegpo1 = outputItem.Members["DisplayName"].Value.ToString();

                                if (!IsSchedule)
                                {
                                    objStatusUpdater.ReportProgress(strOverAllDesc, "Collecting Details For : " + policynamegpo1, rowIndex);
                                }

                                dtReport.Rows[rowIndex]["Name"] = outputItem.Members["DisplayName"].Value.ToString();
                                dtReport.Rows[rowIndex]["DomainName"] = outputItem.Members["DomainName"].Value.ToString();
                                dtReport.Rows[rowIndex]["OwnerName"] = outputItem.Members["Owner"].Value.ToString();
                                // Both times are stored as their raw values, unlike the other
                                // columns, which are converted to strings.
                                dtReport.Rows[rowIndex]["CreationTime"] = outputItem.Members["CreationTime"].Value;
                                dtReport.Rows[rowIndex]["ModifiedTime"] = outputItem.Members["ModificationTime"].Value;
                                dtReport.Rows[rowIndex]["Status"] = outputItem.Members["GpoStatus"].Value.ToString();


                                // Checked after each row is filled; returning here skips
                                // UpdateDatatable, so rows collected so far are not saved.
                                if (blnCancelled) return;
                                rowIndex++;
                            }

                        }

                        // Writes the filled table back using the same select query used to load
                        // it.
                        objDB.UpdateDatatable(dtReport, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());

                        objDB = null;
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "Collect_Group_Policies", "Cannot Enumerate Group Policies", ex.Message);
                    }
                }
                finally
                {
                    // Runs on success, cancel or error, so the remote session is released whenever
                    // it was created.
                    if (objRunspace != null)
                    {
                        objRunspace.Dispose();
                        objRunspace.Close();
                    }
                }

            }
            catch (Exception var)
            {
                // Catches failures outside the inner try, such as the progress report before
                // connecting.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "ConnectionPowershell", var.Message);
            }

        }
      

        #endregion


        #region Get_Server_Details

       

        /// <summary>
        /// Looks up the settings row for the server and fills the Exchange and directory values,
        /// then reads both passwords from stored network credentials.
        /// </summary>
        public void GetServerDetails(string ServerFQDN, ref string ExchangeServer, ref string ServerUserName, ref string ServerPassword, ref string ServerVersion, ref string DirectorySeverName, ref string DirectoryUsername, ref string Directorypassword)
        {
            // Returns the saved "Exchange Server Settings" rows for this FQDN, or null or an empty
            // table when none exist.
            DataTable dt = O365Planning.Common.Common.GetServerSettingsFromXML("Exchange Server Settings", ServerFQDN);

            // Compared in lower case against the SelectedServerFQDN property, so "EX01.Corp.local"
            // matches "ex01.corp.local"; with no match the previous values stay.
            if (dt != null && dt.Rows.Count > 0 && dt.Rows[0]["Exchange Server FQDN"].ToString().ToLower() == SelectedServerFQDN.ToLower())
            {
                ExchangeServer = dt.Rows[0]["Exchange Server"].ToString();
                ServerUserName = dt.Rows[0]["Exchange Username"].ToString();

                ServerVersion = dt.Rows[0]["Exchange Version"].ToString();

                // The directory values are written straight to the fields, which are also the ref
                // targets the collectors pass.
                SelectedDirectoryServer = dt.Rows[0]["Directory Server"].ToString();
                SelectedDirectoryUserName = dt.Rows[0]["Directory Username"].ToString();
            }

            // Credentials are fetched by the user names now held in the fields, whether or not a
            // settings row matched; a missing credential makes the cast null and Password throws.
            System.Net.NetworkCredential getserver = MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(SelectedExchangeUserName) as System.Net.NetworkCredential;
            ServerPassword = getserver.Password;
            System.Net.NetworkCredential getdirectory = MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(SelectedDirectoryUserName) as System.Net.NetworkCredential;
            Directorypassword = getdirectory.Password;
           
        }

        #endregion

        #endregion

        
        #region Cancel the Report 

        /// <summary>
        /// Handler for the dialog's cancel event; it only raises the flag, and each collector stops
        /// at its next check.
        /// </summary>
        private void CancelCollection()
        {
            blnCancelled = true;
        }

        #endregion

        #region functions

        public void passingvalues(List<string> policygpo1 = null, Dictionary<string, string> gpousersgroup1 = null)
        {
        }
        #endregion
        #region Policy report
        
        #region GroupPolicyPermissions
        /// <summary>
        /// For each policy and each target name, runs Get-GPPermission and appends one row per
        /// returned entry with the policy, target, permission, target type and inheritance.
        /// </summary>
        private void CollectGroupPolicyPermissions()
        {
            strOverAllDesc += "List Of Policy Permissions";

            string policyname = string.Empty;
            String permissiontype;
            String Permission;
            string typec = string.Empty;


            // Starts at 1, so the connecting step is shown as progress 1 rather than 0.
            int count = 1;
            O365Planning.Collection.DataBaseTables objDB = new O365Planning.Collection.DataBaseTables();




            Runspace objRunspace = null;


            try
            {
            if (!blnSynchronousMode)
            {
                objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", count);
            }

                try
                {
                    try
                    {
                        if (blnCancelled) return;
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref strExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref strDirectoryPassword);

                        System.Security.SecureString passWord = new System.Security.SecureString();
                        foreach (char c in strDirectoryPassword)
                        {
                            passWord.AppendChar(c);
                        }
                        string schemaURI = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";
                        PSCredential credential = new PSCredential(SelectedDirectoryUserName, passWord);

                        var connectInfo = new WSManConnectionInfo(false, SelectedDirectoryServer, intWinRMPort, "/wsman", schemaURI, credential);
                        objRunspace = RunspaceFactory.CreateRunspace(connectInfo);
                        connectInfo.AuthenticationMechanism = AuthenticationMechanism.Negotiate;

                        objRunspace.Open();

                        int rowIndex = 0;


                        // Loads the permission table; as in the policy collector, rowIndex
                        // addresses new rows from zero.
                        objDB.GetResultedTable(DBName, "Select * from " + ReportName, ref dtReport);
                        using (PowerShell PowerShellInstance = PowerShell.Create())
                        {
                            PowerShellInstance.Runspace = objRunspace;

                            passingvalues(policygpo1, gpousersgroup1);
                            // After this loop typec holds the last value enumerated, and that one
                            // target type is sent with every query below.
                            foreach (var name in gpousersgroup1.Values)
                            {
                                typec = name.ToString();
                            }
                            // One query per policy and target pair, for example 2 policies and 3
                            // targets make 6 calls.
                            foreach (string yu in policygpo1)
                            {
                                policyname = yu;
                                foreach (string agroup in gpousersgroup1.Keys)
                                {
                                    string getkeyvalue = agroup;
                                    PSCommand psCommand = new PSCommand();
                                    psCommand.AddCommand("get-Gppermission");

                                    psCommand.AddParameter("Name", policyname);
                                    psCommand.AddParameter("TargetName", getkeyvalue);
                                    psCommand.AddParameter("TargetType", typec);
                                    // Assigning Commands replaces the previous command, so each
                                    // Invoke runs only this query.
                                    PowerShellInstance.Commands = psCommand;
                                    if (!IsSchedule)
                                    {
                                        // The progress value is the number of targets, not a
                                        // running position.
                                        objStatusUpdater.ReportProgress(strOverAllDesc, "Intializing : " + policyname + " : " + getkeyvalue, gpousersgroup1.Keys.Count);
                                    }
                                    foreach (PSObject outputItem in PowerShellInstance.Invoke())
                                    {
                                        // Checked per result; returning here skips the save and
                                        // leaves collected rows unsaved.
                                        if (blnCancelled) return;

                                        if (!IsSchedule)
                                        {
                                            objStatusUpdater.ReportProgress(strOverAllDesc, "Collecting Details for: " + policyname + " : " + getkeyvalue, gpousersgroup1.Keys.Count);
                                        }

                                       permissiontype = string.Empty;

                                        Permission = outputItem.Members["permission"].Value.ToString();
                                        // Drops the first three characters; a value shorter than
                                        // three throws and is logged by the inner catch.
                                        string permissionoutput = Permission.Substring(3);
                               
                                  
                                  
                                        // Read, Edit, Apply and Custom pass through unchanged; any
                                        // other value leaves permissiontype empty.
                                        if (permissionoutput ==  "Read")
                                        {
                                            permissiontype = permissionoutput;
                                        }
                                       else if (permissionoutput == "Edit" || permissionoutput == "Apply")
                                        {
                                            permissiontype = permissionoutput;
                                        }
                                        else if (permissionoutput == "Custom")
                                        {
                                            permissiontype = permissionoutput;
                                        }
                                       else if (permissionoutput == "EditDeleteModifySecurity")
                                        {
                                            string[] values = {"Edit", "Delete", "ModifySecurity" };
                                            // Joined with " ," this gives "Edit ,Delete
                                            // ,ModifySecurity".
                                            permissiontype = string.Join(" ,",values);
                                        }
                                   
                                   
                                    
                                    
                                        


                                        // Only the raw value is tested, so a row is still written
                                        // when permissiontype stayed empty.
                                        if (Permission != string.Empty)
                                        {
                                            dtReport.Rows.Add();




                                            dtReport.Rows[rowIndex]["PolicyName"] = policyname;
                                            dtReport.Rows[rowIndex]["Name"] = getkeyvalue;
                                            dtReport.Rows[rowIndex]["Permission"] = permissiontype;
                                            // Every row gets the same single target type held in
                                            // typec.
                                            dtReport.Rows[rowIndex]["type"] = typec;
                                            dtReport.Rows[rowIndex]["IsInherited"] = outputItem.Members["Inherited"].Value.ToString();

                                            rowIndex++;
                                        }
                                    }
                                }
                            }
                        }

                        // Saves all rows gathered across every policy and target pair in one
                        // update.
                        objDB.UpdateDatatable(dtReport, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());

                        objDB = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "CollectGroupPolicyPermissionReport", ex.Message);
                    }
                }
                finally
                {
                    // Releases the remote session on success, cancel or error.
                    if (objRunspace != null)
                    {
                        objRunspace.Dispose();
                        objRunspace.Close();
                    }
                }

            }
            catch (Exception Psconerror)
            {
                // Catches failures outside the inner try, such as the progress report before
                // connecting.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "ConnectionPowershell", Psconerror.Message);
            }

        }
        #endregion

        #endregion
    }
}
