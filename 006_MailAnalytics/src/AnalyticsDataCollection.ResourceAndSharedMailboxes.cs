/*
 * Builds report rows about room and shared mailboxes from Exchange data and writes them into an
 * Access, SQL Server or SQLite database, chosen by Valuestore.DBType. Each report method first
 * passes a CREATE statement for its table to CheckAndCreateDatabaseTables. It then fills the
 * shared reportTable field and hands each new row to WritetoDatabase at once, tagging rows with
 * the sessionIndex field. Room events are read by binding each appointment through EWS. Top users
 * are counted by grouping required attendees gathered in the listEmailandDispName field. The
 * shared-mailbox response-time summary first collects send-as trustees through Exchange Online
 * PowerShell, then runs the remaining steps in a fixed order.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Web;
using Pelvera.Office.Application.Logging.Logs;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using SystemIO = System.IO;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {

        /// <summary>
        /// Collects Calendar events of mailbox
        /// </summary>
        /// <param name="itemColl"></param>
        /// <param name="service"></param>
        /// <param name="MailBoxDisplayName"></param>
        /// <param name="MailboxAddress"></param>
        /// <param name="srcFolderPath"></param>
        /// <param name="FolderDisplayName"></param>
        public void GetRoomEvents(List<Microsoft.Exchange.WebServices.Data.Item> itemColl, ExchangeService service,
            string MailBoxDisplayName, string MailboxAddress, string srcFolderPath, string FolderDisplayName, SqlConnection connection, OleDbConnection oledbconn
             , SQLiteConnection sqliteconn)
        {
            // Used only by the outer catch; failures for single items are logged under
            // "GetRoomEvents - foreach" so they can be told apart.
            string methodName = "GetRoomEvents";
            try
            {
                // reportTableName names the target table. CheckAndCreateDatabaseTables receives it together
                // with the CREATE statement for the selected database type.
                reportTableName = "tblRoomEvents_1";
                // If DBType matches none of the three branches, strSQL stays empty when it is
                // passed on.
                String strSQL = String.Empty;
                // All three statements define the same sixteen columns with the same names and
                // order; only the engine's type names differ.
                if (Valuestore.DBType == (short)DBType.MSAccess)
                {
                    strSQL = "create table tblRoomEvents_1([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Subject] LONGTEXT, [Organizer] LONGTEXT, [Created Date] DateTime, [Start Date] DateTime, [End Date] DateTime, [Duration (in Hours)] LONGTEXT, [Location] LONGTEXT, [Required Attendees] LONGTEXT, [Optional Attendees] LONGTEXT, [Is Reminder Set] LONGTEXT, [Reminder Date] DateTime, [Is Recurring] LONGTEXT, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (short)DBType.SQLServer)
                {
                    strSQL = "create table tblRoomEvents_1([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Subject] nvarchar(max), [Organizer] nvarchar(max), [Created Date] datetime, [Start Date] datetime, [End Date] datetime, [Duration (in Hours)] nvarchar(max), [Location] nvarchar(max), [Required Attendees] nvarchar(max), [Optional Attendees] nvarchar(max), [Is Reminder Set] nvarchar(max), [Reminder Date] datetime, [Is Recurring] nvarchar(max), [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (short)DBType.SQLite)
                {
                    strSQL = "create table tblRoomEvents_1([Mailbox Name] nvarchar, [Email Address] nvarchar, [Subject] nvarchar, [Organizer] nvarchar, [Created Date] datetime, [Start Date] datetime, [End Date] datetime, [Duration (in Hours)] nvarchar, [Location] nvarchar, [Required Attendees] nvarchar, [Optional Attendees] nvarchar, [Is Reminder Set] nvarchar, [Reminder Date] datetime, [Is Recurring] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(connection, oledbconn, sqliteconn, strSQL, reportTableName, Valuestore.DBType);
                // reportTable is replaced on every call, and its column names match the CREATE
                // statement. Columns added without a type are string columns in a DataTable.
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(System.String));
                reportTable.Columns.Add("Email Address", typeof(System.String));
                reportTable.Columns.Add("Subject", typeof(System.String));
                reportTable.Columns.Add("Organizer", typeof(System.String));
                reportTable.Columns.Add("Created Date");
                reportTable.Columns.Add("Start Date");
                reportTable.Columns.Add("End Date");
                reportTable.Columns.Add("Duration (in Hours)");
                reportTable.Columns.Add("Location", typeof(System.String));
                reportTable.Columns.Add("Required Attendees", typeof(System.String));
                reportTable.Columns.Add("Optional Attendees", typeof(System.String));
                reportTable.Columns.Add("Is Reminder Set", typeof(System.String));
                reportTable.Columns.Add("Reminder Date");
                reportTable.Columns.Add("Is Recurring", typeof(System.String));
                reportTable.Columns.Add("SessionIndex", typeof(int));
                reportTable.Columns.Add("CurrentDate");

                // Computed once per call, so every row written by this call carries the same
                // timestamp; if conversion throws, the empty catch leaves it null.
                object objcurrentdate = null;
                try
                {
                    // The invariant culture and the fixed MM/dd/yyyy HH:mm:ss pattern keep the
                    // text the same on any machine culture before ConvertValueToDbtype parses it.
                    objcurrentdate = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                foreach (Microsoft.Exchange.WebServices.Data.Item item in itemColl)
                {
                    try
                    {
                        // Items that are not appointments are skipped without any log entry.
                        if (item is Microsoft.Exchange.WebServices.Data.Appointment)
                        {
                            // Bind loads the appointment's properties from the server by its Id,
                            // so there is one server call for each item in itemColl.
                            Microsoft.Exchange.WebServices.Data.Appointment appointment = Microsoft.Exchange.WebServices.Data.Appointment.Bind(service, item.Id);
                            DataRow dr = reportTable.NewRow();
                            dr["Mailbox Name"] = MailBoxDisplayName;
                            dr["Email Address"] = MailboxAddress;
                            dr["Subject"] = appointment.Subject;

                            dr["Organizer"] = appointment.Organizer.Address;
                            dr["Created Date"] = ConvertValueToDbtype(appointment.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Start Date"] = ConvertValueToDbtype(appointment.Start.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                            dr["End Date"] = ConvertValueToDbtype(appointment.End.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                            // TotalHours is a double rendered in the current culture; a 90-minute
                            // meeting gives 1.5 and is stored as that text.
                            dr["Duration (in Hours)"] = appointment.Duration.TotalHours.ToString();

                            dr["Location"] = appointment.Location;
                            // Addresses are joined with ", " and the tail is removed below. With
                            // attendees A and B the loop builds "A, B, ", Trim gives "A, B," and
                            // TrimEnd(',') gives "A, B"; no attendees leaves an empty string.
                            string reqAttendees = string.Empty;
                            foreach (Microsoft.Exchange.WebServices.Data.Attendee requiredAttendees in appointment.RequiredAttendees)
                                reqAttendees = reqAttendees + requiredAttendees.Address + ", ";
                            reqAttendees = reqAttendees.Trim().TrimEnd(',');
                            dr["Required Attendees"] = reqAttendees;

                            string optAttendees = string.Empty;
                            foreach (Microsoft.Exchange.WebServices.Data.Attendee optionalAttendees in appointment.OptionalAttendees)
                                optAttendees = optAttendees + optionalAttendees.Address + ", ";
                            optAttendees = optAttendees.Trim().TrimEnd(',');
                            dr["Optional Attendees"] = optAttendees;

                            // The boolean goes into a string column, so it is stored as its text
                            // form.
                            dr["Is Reminder Set"] = appointment.IsReminderSet;
                            dr["Reminder Date"] = ConvertValueToDbtype(appointment.ReminderDueBy.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Is Recurring"] = appointment.IsRecurring;

                            // sessionIndex is an instance field, so all rows from one run share
                            // the same session number.
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = objcurrentdate;

                            // The row is added to reportTable before the write, and
                            // WritetoDatabase receives both the row and the table.
                            reportTable.Rows.Add(dr);

                            // Each row is written as soon as it is built, so rows already written
                            // stay stored if a later item fails.
                            WritetoDatabase(dr, connection, oledbconn, sqliteconn, reportTable);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging here lets the loop continue with the next item.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRoomEvents - foreach", ex.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when setup or table creation throws; in that case no rows are written
                // for this call.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, e.Message);
            }
        }

        /// <summary>
        /// Collects list of top users on resource mailboxes(Room/Shared) 
        /// </summary>
        /// <param name="itemColl"></param>
        /// <param name="MailboxAddress"></param>
        /// <param name="srcFolderPath"></param>
        public void GetListofTopUsersOnRessourceMB(List<Microsoft.Exchange.WebServices.Data.Item> itemColl, ExchangeService Service,
                 string MailBoxDisplayName, string MailboxAddress, string srcFolderPath, string p3, SqlConnection connection, OleDbConnection oledbconn
                 , SQLiteConnection sqliteconn)
        {
            // Every catch in this method logs under this name, including per-attendee and per-row
            // failures.
            string methodName = "GetListofTopUsersOnRessourceMB";
            try
            {
                reportTableName = "tblTopUsersONResourceMailBox";
                String strSQL = String.Empty;

                // As in GetRoomEvents, the three statements differ only in engine type names.
                if (Valuestore.DBType == (short)DBType.MSAccess)
                {
                    strSQL = "create table tblTopUsersONResourceMailBox([Email Address] LONGTEXT,[Session Index] integer,[Current Date] DateTime,[Total count] integer,[DisplayName] LONGTEXT)";
                }
                else if (Valuestore.DBType == (short)DBType.SQLServer)
                {
                    strSQL = "create table tblTopUsersONResourceMailBox([Email Address] nvarchar(Max),[Session Index] int,[Current Date] DateTime,[Total count] int,[DisplayName] nvarchar(Max))";
                }
                else if (Valuestore.DBType == (short)DBType.SQLite)
                {
                    strSQL = "create table tblTopUsersONResourceMailBox([Email Address] nvarchar,[Session Index] int,[Current Date] DateTime,[Total count] int,[DisplayName] nvarchar)";
                }

                CheckAndCreateDatabaseTables(connection, oledbconn, sqliteconn, strSQL, reportTableName, Valuestore.DBType);
                // The DataTable uses "DisplayName", "Session Index", "Current Date" and "Total
                // count", the same names the CREATE statements give those columns.
                reportTable = new DataTable();
                // None of these columns is given a type, so the integer count and session index
                // are held as string columns in the DataTable.
                reportTable.Columns.Add("Email Address");
                reportTable.Columns.Add("DisplayName");
                reportTable.Columns.Add("Session Index");
                reportTable.Columns.Add("Current Date");
                reportTable.Columns.Add("Total count");

                object objcurrentdate = null;
                try
                {
                    // Unlike GetRoomEvents, a failed conversion is logged here; objcurrentdate
                    // then stays null for every row.
                    objcurrentdate = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message); }

                // Each item is bound as an Appointment whatever its type; if Bind or the attendee
                // loop throws, the error is logged and the next item is processed.
                foreach (Microsoft.Exchange.WebServices.Data.Item item in itemColl)
                {
                    try
                    {
                        foreach (Microsoft.Exchange.WebServices.Data.Attendee requiredAttendees in Microsoft.Exchange.WebServices.Data.Appointment.Bind(Service, item.Id).RequiredAttendees)
                        {
                            // Attendee derives from EmailAddress, so this cast always succeeds and
                            // exposes Address and Name.
                            Microsoft.Exchange.WebServices.Data.EmailAddress attendee = (Microsoft.Exchange.WebServices.Data.EmailAddress)requiredAttendees;
                            string emailaddress = attendee.Address;
                            string DisplayName = attendee.Name;
                            ListEmailandDispName items = new ListEmailandDispName
                            {
                                emailaddress = emailaddress,
                                DisplayName = DisplayName
                            };
                            // listEmailandDispName is a field and is never cleared here, so attendees gathered by an
                            // earlier call on this instance are counted again together with this
                            // mailbox's attendees.
                            listEmailandDispName.Add(items);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                    }

                }
                //LINQ to query the above List of objects to find out the attendee.

                if (listEmailandDispName.Count != 0)
                {
                    // Grouping uses both address and display name. An attendee in three
                    // appointments under one name gives a single entry with count 3. The same
                    // address seen under two names gives two entries.
                    var list = listEmailandDispName.GroupBy(g => new { g.emailaddress, g.DisplayName }).Select(g => new
                    {
                        emailaddress = g.Key.emailaddress,
                        DisplayName = g.Key.DisplayName,
                        count = g.Count(),
                    }).ToList();

                    // One database row is built and written for each distinct address and name
                    // pair; a failure on one pair is logged and the rest continue.
                    foreach (var key in list)
                    {
                        //1.Email Address 
                        try
                        {
                            DataRow dr = reportTable.NewRow();
                            dr["Email Address"] = key.emailaddress;
                            dr["DisplayName"] = key.DisplayName;
                            dr["Current Date"] = objcurrentdate;
                            dr["Session Index"] = sessionIndex;
                            //2. Count    
                            dr["Total count"] = key.count;

                            reportTable.Rows.Add(dr);

                            WritetoDatabase(dr, connection, oledbconn, sqliteconn, reportTable);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure outside the loops, such as in table creation, ends the method here.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, e.Message);
            }
        }


        /// <summary>
        /// Adds the send-as trustees of mailbox mbx to adict, keyed by trustee with the
        /// permission's Identity as value; keys already present, including the caller's seed entry,
        /// are left unchanged.
        /// </summary>
        private void GetSharedMailboxsendasPermissions(Dictionary<string, string> adict, string mbx)
        {
            try
            {


                // The stored password is copied character by character into a SecureString,
                // because PSCredential takes a SecureString.
                string UName = MailSuite.Support.Valuestore.UserName;
                string pwd = MailSuite.Support.Valuestore.Password;
                var ssStr = new SecureString();
                foreach (char c in pwd)
                {
                    ssStr.AppendChar(c);
                }

                var PSCred = new PSCredential(UName, ssStr);

                // The connection info pairs the Exchange Online remote PowerShell endpoint and
                // schema with the credential; it is used only on the non-MFA path below.
                WSManConnectionInfo OConnInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"),
                                                            "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                                                                                PSCred);

                string connectionString = "https://outlook.office365.com/powershell-liveid/";


                Runspace runspace = null;

                // Without MFA a fresh runspace is opened from the stored user name and password.
                // With MFA one runspace is kept in Valuestore.RegularRunspace and reused, and it
                // is replaced here if it has closed.
                if (!Valuestore.UseMFA)
                {
                    // On this path a runspace is opened on every call and then closed and disposed
                    // in the finally block.
                    Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, connectionString, out runspace, OConnInfo, "");
                    // If OpenRunspace hands back a runspace in the Closed state, it is opened here
                    // before use.
                    if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        runspace.Open();
                    }
                }
                else
                {
                    string psoutput = String.Empty;
                    // The first MFA call creates the runspace and caches it in
                    // Valuestore.RegularRunspace for later calls.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref psoutput, out runspace, "");
                        Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = Valuestore.RegularRunspace;
                        // Only the Closed state causes a new MFA connection; a runspace in any
                        // other state is reused as it is.
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref psoutput, out runspace, "");
                            Valuestore.RegularRunspace = runspace;
                        }
                    }
                }
                /*Get SendAs permission through exchange powershell cmdlet - Get-Recipientpermission*/

                PowerShell psCmd = null;
                try
                {
                    // The command is set up only when the current report is one of these two
                    // names; ResultSize unlimited asks for every permission entry on the mailbox.
                    if (Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "Response Time Summary for Shared Mailbox")
                    {
                        psCmd = PowerShell.Create().AddCommand("Get-RecipientPermission");
                        psCmd.AddParameter("Identity", mbx);
                        psCmd.AddParameter("ResultSize", "unlimited");
                        psCmd.Runspace = runspace;
                    }
                    // Invoke runs synchronously in the assigned runspace and returns one PSObject
                    // for each permission entry.
                    Collection<PSObject> psOutput = psCmd.Invoke();
                    foreach (PSObject pso in psOutput)
                    {
                        try
                        {
                            String trus = pso.Properties["Trustee"].Value.ToString();
                            String identity = pso.Properties["Identity"].Value.ToString();
                            // The mailbox's own self entry is skipped, so only other accounts are
                            // counted as send-as users.
                            if (trus != "NT AUTHORITY\\SELF")
                            {
                                // The first identity seen for a trustee is kept, and later
                                // duplicates are ignored.
                                if (!adict.ContainsKey(trus))
                                {
                                    adict.Add(trus, identity);
                                }
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSharedMailboxsendasPermissions - foreach", ex.Message); }
                    }
                }
                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSharedMailboxsendasPermissions", ex.Message); }
                finally
                {
                    // The runspace is closed and disposed in this block only when it is not the
                    // cached MFA runspace, so the next call can reuse the cached one.
                    psCmd.Dispose();
                    // Because the cached MFA runspace is left open, the next call can reuse it
                    // without signing in again.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Close();
                        runspace.Dispose();
                    }
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSharedMailboxsendasPermissions", ex.Message); }
        }


        /// <summary>
        /// Runs the shared-mailbox response-time report in a fixed order: it collects send-as
        /// users, reads the filter inputs, gathers sent mails, fills a sent-mail table, creates the
        /// report table and finally builds the conversation summary.
        /// </summary>
        internal void GetResponseTimeSummaryForSharedMailbox(ExchangeService service, List<Microsoft.Exchange.WebServices.Data.Item> itemColl, string mailboxAddress, int TopAdditionalSender, string folderPath, string folderDisplayName
            , SQLiteConnection sqliteconn, OleDbConnection oledbconn, SqlConnection sqlconn, List<MailSuite.Support.Valuestore.ResponseTimeInputs> AllTeamMember
            , string p, bool isTenantCall, ExchangeService service365, ref int ctrVar1, ref int ctrVar2, ref int ctrVar3, ref int ctrVar4, ref int ctrVar5
            , ref int ctrVar6, ref int ctrVar7, ref int ctrVar8, ref int ctrVar9, Microsoft.Exchange.WebServices.Data.Folder inFolder, string types)
        {
            // Keys are mailbox or trustee identifiers and values are display names or identities;
            // the set is passed to the sent-mail step.
            Dictionary<string, string> sendasMailPermissionDict = new Dictionary<string, string>();

            // The mailbox itself is seeded first, so it is part of the sender set, and a trustee
            // equal to folderPath is not added again.
            sendasMailPermissionDict.Add(folderPath, folderDisplayName);
            // this method is for getting the members in shared mailbox which was given sendas permission
            GetSharedMailboxsendasPermissions(sendasMailPermissionDict, folderPath);

            SearchFilter sftemp = null;
            SearchFilter toSendfilter = null;
            SearchFilter toForwardfilter = null;
            // These two values are passed by ref, so GetResponseTimeInputs may replace them; the
            // values after that call are the ones used in later steps.
            string strViaType = mailboxAddress;
            string strMaxTopAdditional = TopAdditionalSender.ToString();
            FrmAnalyticsStatus.GetResponseTimeInputs(ref sftemp, ref toSendfilter, ref toForwardfilter, ref strViaType, ref strMaxTopAdditional);
            // Uses the forward filter and the send-as dictionary built above, so it must run after
            // GetSharedMailboxsendasPermissions.
            GetdisGroupSendAsUserSentMails(service, toForwardfilter, sendasMailPermissionDict, p, sqliteconn, sqlconn, oledbconn);

            // GetsentMailRecords fills this table, and the table is then passed to the summary
            // step.
            DataTable table = new DataTable();
            GetsentMailRecords(table, sqliteconn, sqlconn, oledbconn, p);

            // The report table is created before InboxSharedmailboxconversationsummary runs, and
            // isTenantCall is passed along with the connections.
            CreateTableSharedMailboxResponseTime(MailSuite.Support.Valuestore.DBType, sqliteconn, sqlconn, oledbconn, isTenantCall);

            // The nine counters are passed by ref, so the caller's totals carry across calls for
            // successive folders or mailboxes.
            InboxSharedmailboxconversationsummary(service, itemColl, table, folderDisplayName, sqliteconn, sqlconn, oledbconn, strMaxTopAdditional, strViaType, folderPath, toForwardfilter
            , ref ctrVar1, ref ctrVar2, ref ctrVar3, ref ctrVar4, ref ctrVar5
            , ref ctrVar6, ref ctrVar7, ref ctrVar8, ref ctrVar9, inFolder, types);
        }
    }
}
