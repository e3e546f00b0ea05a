/*
 * Turns each stored date-range choice into Exchange Web Services search filters on the time an
 * item was received. It then opens a remote PowerShell runspace and, for each selected mailbox,
 * points the EWS service at that mailbox and collects its Inbox and other mail folders. It also
 * builds a SQL SELECT for the current report and passes it to the grid-filling routines. The
 * methods share state through the static Valuestore settings and through form fields such as the
 * database connections. Most failures are written to ActiveErrorLogWriter rather than thrown, so
 * callers get partial or unchanged results instead of an exception.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Teams
{
    public partial class FrmTeamsOutputDisplay : System.Windows.Forms.Form
    {
        /// <summary>
        /// Results come back only through the ref parameters, so the caller's values stay as they
        /// were when UserinboxinputDetails is empty. When it has several entries, each entry
        /// overwrites the filters, and the values from the last entry that reached a branch are
        /// returned.
        /// </summary>
        public static void GetResponseTimeInputs(ref SearchFilter Greaterthan, ref SearchFilter Lessthan, ref SearchFilter Filter, ref string timeformat, ref string timevalue)
        {
            foreach (Valuestore.ResponseTimeInputs Userinbox in Valuestore.UserinboxinputDetails)
            {

                // These two values are set before the try block. A later failure on the same entry
                // therefore still changes them, and they always reflect the last entry.
                timeformat = Userinbox.TimeFormat;
                timevalue = Userinbox.TimeValue;
                // Every boundary comes from today's midnight, so results stay the same throughout
                // a day. End bounds are the last second of a day, found by adding whole days and
                // then subtracting one second.
                DateTime toDate = DateTime.Today;
                // One second before today's midnight is 23:59:59 of the previous day. Taking .Date
                // of it gives yesterday's midnight.
                DateTime yesterday = toDate.AddSeconds(-1);
                // DayOfWeek counts Sunday as 0. On a Wednesday (3) this steps back three days to
                // the Sunday at midnight, so weeks run Sunday to Saturday.
                DateTime fromthisweek = toDate.AddDays(-((int)toDate.DayOfWeek));
                DateTime tothisweek = fromthisweek.AddDays(7).AddSeconds(-1);
                // Last week is the seven days before this week's Sunday. It ends one second before
                // that Sunday begins.
                DateTime fromlastweek = fromthisweek.AddDays(-7);
                DateTime tolastweek = fromthisweek.AddSeconds(-1);
                // On day 17 of a month, AddDays(1 - 17) steps back 16 days to day 1. On day 1 it
                // adds nothing.
                DateTime fromthismonth = toDate.AddDays(1 - toDate.Day);
                // Adding a month to day 1 and subtracting one second gives the last second of the
                // month. This works for any month length.
                DateTime tothismonth = fromthismonth.AddMonths(1).AddSeconds(-1);
                DateTime fromlastmonth = fromthismonth.AddMonths(-1);
                DateTime tolastmonth = fromthismonth.AddSeconds(-1);
                DateTime last7days = DateTime.Now;
                // The try sits inside the loop. A bad entry, such as a null DateRange or an
                // unparseable FromDate, is logged and the loop continues with the next entry.
                try
                {
                    if (Userinbox.DateRange.ToLower() == "last 7 days")
                    {
                        // The window covers seven calendar days including today: midnight six days
                        // ago through 23:59:59 today.
                        DateTime enddate = toDate.Date;
                        last7days = toDate.AddDays(-6).Date;
                        enddate = Convert.ToDateTime(enddate).Date.AddDays(1).AddSeconds(-1);
                        last7days = Convert.ToDateTime(last7days).Date;
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, last7days);

                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, enddate);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                    else if (Userinbox.DateRange.ToLower() == "today")
                    {
                        DateTime fromtoday = toDate.Date;
                        // Adding 23:59:59 and then taking .Date gives back today's midnight. The
                        // lower bound is therefore the start of today and the upper bound is
                        // endtoday.
                        last7days = toDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                        last7days = Convert.ToDateTime(last7days).Date;
                        DateTime endtoday = fromtoday.Date.AddDays(1).AddSeconds(-1);
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, last7days);
                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, endtoday);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                    else if (Userinbox.DateRange.ToLower() == "yesterday")
                    {
                        // The bounds are yesterday's midnight through yesterday 23:59:59. The
                        // last7days values computed here do not reach the filters.
                        DateTime fromyesterday = yesterday.Date;
                        last7days = yesterday.AddHours(23).AddMinutes(59).AddSeconds(59);
                        last7days = Convert.ToDateTime(last7days).Date;
                        
                        DateTime toyesterday = fromyesterday.Date.AddDays(1).AddSeconds(-1);
                        last7days = Convert.ToDateTime(last7days).Date;
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, fromyesterday);
                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, toyesterday);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                    else if ((Userinbox.DateRange.ToLower() == "thisweek") || (Userinbox.DateRange.ToLower() == "this week"))
                    {
                        // Here enddate holds the start of the week (Sunday midnight) and last7days
                        // holds the end (Saturday 23:59:59), although the names suggest otherwise.
                        DateTime enddate = fromthisweek.Date;
                        last7days = tothisweek.Date;
                        last7days = Convert.ToDateTime(last7days).Date;
                        last7days = last7days.AddDays(1).AddSeconds(-1);
                        enddate = Convert.ToDateTime(enddate).Date;
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, enddate);

                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, last7days);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                    else if ((Userinbox.DateRange.ToLower() == "lastweek") || (Userinbox.DateRange.ToLower() == "last week"))
                    {
                        // The window runs from the Sunday midnight one week before this week's
                        // Sunday. It ends at 23:59:59 on the following Saturday.
                        DateTime firstday = fromlastweek.Date;
                        last7days = tolastweek.Date;
                        last7days = Convert.ToDateTime(last7days).Date;
                        last7days = last7days.AddDays(1).AddSeconds(-1);
                        firstday = Convert.ToDateTime(firstday).Date;
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, firstday);

                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, last7days);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                    else if ((Userinbox.DateRange.ToLower() == "thismonth") || (Userinbox.DateRange.ToLower() == "this month"))
                    {
                        // The window runs from day 1 at midnight through 23:59:59 on the month's
                        // last day, including days that have not happened yet.
                        DateTime fmonth = fromthismonth.Date;
                        last7days = tothismonth.Date;
                        last7days = Convert.ToDateTime(last7days).Date;
                        last7days = last7days.AddDays(1).AddSeconds(-1);
                        fmonth = Convert.ToDateTime(fmonth).Date;
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, fmonth);

                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, last7days);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                    else if ((Userinbox.DateRange.ToLower() == "lastmonth") || (Userinbox.DateRange.ToLower() == "last month"))
                    {
                        // The window is the whole previous month. Its end is one second before
                        // this month's day 1.
                        DateTime fmonth = fromlastmonth.Date;
                        last7days = tolastmonth.Date;
                        last7days = Convert.ToDateTime(last7days).Date;
                        last7days = last7days.AddDays(1).AddSeconds(-1);
                        fmonth = Convert.ToDateTime(fmonth).Date;
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, fmonth);

                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, last7days);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                    else if (Userinbox.DateRange.ToLower() == "between")
                    {
                        // Both ends are parsed with Convert.ToDateTime. If either fails to parse,
                        // the exception is caught below and this entry's filters keep their
                        // earlier values.
                        DateTime enddate = Convert.ToDateTime(Userinbox.ToDate).Date.AddDays(1).AddSeconds(-1);
                        DateTime fdate = Convert.ToDateTime(Userinbox.FromDate).Date;
                        //Filter by From Date
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, fdate);

                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, enddate);

                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);

                    }
                    else if (Userinbox.DateRange.ToLower() == "on or before")
                    {
                        // The end bound is 23:59:59 of FromDate, so items received at any time on
                        // that day are included.
                        DateTime enddate = Convert.ToDateTime(Userinbox.FromDate).Date.AddDays(1).AddSeconds(-1);
                        DateTime For10years = enddate.AddYears(-10).Date;
                        //Filter by To Date
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, enddate);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, For10years);
                        // Filter contains only the upper bound. The ten-year lower bound in
                        // Greaterthan goes back through its ref but is not part of Filter.
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Lessthan);
                    }
                    else if (Userinbox.DateRange.ToLower() == "on or after")
                    {
                        DateTime todate = Convert.ToDateTime(Userinbox.FromDate).Date;
                        // The optional upper bound is the current moment, including the time of
                        // day, not the end of a day.
                        DateTime Today = DateTime.Now;
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, todate);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, Today);
                        // Filter contains only the lower bound, so it matches everything received
                        // from midnight of FromDate onward.
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan);
                    }
                    else if (Userinbox.DateRange.ToLower() == "on")
                    {
                        // This option uses FromDate only and covers that single day from midnight
                        // to 23:59:59.
                        DateTime selectedon = Convert.ToDateTime(Userinbox.FromDate).Date;
                        //Filter by To Date
                        DateTime endtoday = selectedon.Date.AddDays(1).AddSeconds(-1);
                        Greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, selectedon);
                        Lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, endtoday);
                        Filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, Greaterthan, Lessthan);
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName,"Getconversationreportinbox", ex.Message);
                }
            }
        }
        /// <summary>
        /// The runspace opened here lives only for this call and is closed in the finally block.
        /// The folder lists are rebuilt for each matching mailbox on every call.
        /// </summary>
        public void Getitemcollections(ExchangeService Service, SearchFilter Filter,string exceedtimetype, int Exceedtimevalue)
        {
            System.Management.Automation.Runspaces.Runspace runspace = null;
            try
            {
                int cnt = 0;
                // The stored password is copied into a SecureString one character at a time,
                // because PSCredential takes a SecureString.
                System.Security.SecureString Ksecurepd = new System.Security.SecureString();
                string period = Valuestore.Password;
                for (int x = 0; x < period.Length; x++)
                {
                    char letter = period[x];
                    Ksecurepd.AppendChar(letter);
                }
                
                try
                {
                    System.Management.Automation.PSCredential msonlinecreds = new System.Management.Automation.PSCredential(Valuestore.UserName, Ksecurepd);
                    System.Management.Automation.Runspaces.WSManConnectionInfo connectionInfoon2 = new System.Management.Automation.Runspaces.WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", msonlinecreds);

                    string uri = "https://outlook.office365.com/powershell-liveid/";

                    // Without MFA a new runspace is opened each call. With MFA the runspace cached
                    // in Valuestore.RegularRunspace is reused and reconnected only when it is
                    // Closed.
                    if (!Valuestore.UseMFA)
                    {
                        // If OpenRunspace does not produce a runspace, the state check that
                        // follows throws. The catch below logs it, and mailbox processing
                        // continues without a runspace.
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, uri, out runspace, connectionInfoon2, "");
                        if (runspace.RunspaceStateInfo.State == System.Management.Automation.Runspaces.RunspaceState.Closed)
                            runspace.Open();
                    }
                    else
                    {
                        string upn = string.Empty;
                        
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref upn, out runspace, "");
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            // The finally block of this method closes the runspace. Because of
                            // that, on the next MFA call the cached runspace is usually Closed and
                            // this reconnect branch runs.
                            if (runspace.RunspaceStateInfo.State == System.Management.Automation.Runspaces.RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref upn, out runspace, "");
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Runspace errors are logged here and not re-thrown, so the EWS folder work
                    // below still runs.
                    ActiveErrorLogWriter.WriteToLog(ModuleName,"Getconversationreportinbox - tryopenrunspace", ex.Message);
                }
                int usrcount = Valuestore.Userinboxconversationsummary.Where(x => x.ObjectType.ToString() == ReportObjectType).Count();
                foreach (Valuestore.UserSelectionInputs Userinbox in Valuestore.Userinboxconversationsummary)
                {
                    string userType = Userinbox.ObjectType;
                    // Only entries whose ObjectType equals ReportObjectType are processed; the
                    // rest are skipped. cnt counts the processed entries.
                    if (ReportObjectType == userType)
                    {
                        cnt = cnt + 1;
                        // For the distribution-group response-time report, impersonation is left
                        // untouched. Service keeps whatever ImpersonatedUserId an earlier step
                        // set.
                        if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup" && Valuestore.ReportName != "Response Time Summary for Distribution Group")
                        {
                            // If impersonation is not allowed for this address, ImpersonatedUserId
                            // is cleared. Later calls then run as the signed-in account rather
                            // than the previous mailbox.
                            if (objDataColl.CheckImpersonation(Service, Userinbox.EmailAddress))
                            {

                                Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Userinbox.EmailAddress);
                                try
                                {
                                    // The header is removed before it is added, so the Add does
                                    // not collide with the value left by the previous mailbox. Any
                                    // error here is swallowed.
                                    Service.HttpHeaders.Remove("X-AnchorMailbox");
                                    Service.HttpHeaders.Add("X-AnchorMailbox", Userinbox.EmailAddress);
                                }
                                catch { }

                            }
                            else
                                Service.ImpersonatedUserId = null;
                        }
                        // The Inbox is bound first and is always the first entry in
                        // MailBoxFolders. The other sections only add folders to it.
                        WellKnownFolderName WKFN = WellKnownFolderName.Inbox;
                        Folder PublicFolder = Folder.Bind(Service, WKFN);
                        ExtendedPropertyDefinition pidTagDepth = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                        PropertySet folderPropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
                        folderPropertySet.Add(pidTagDepth);
                        Collection<Folder> MailBoxFolders = new Collection<Folder>();
                        MailBoxFolders.Add(PublicFolder);
                        // This collects every folder below the Inbox, at any depth, whose class is
                        // IPF.Note.
                        if (Valuestore.IsSubfoldersIncluded)
                        {
                            Collection<Folder> SubMailboxFolders = new Collection<Folder>();
                            FolderView viewfolderss = new FolderView(int.MaxValue);
                            viewfolderss.Traversal = FolderTraversal.Deep;
                            List<Folder> AllSubFolders = (from x in Service.FindFolders(WellKnownFolderName.Inbox, viewfolderss).Folders.AsEnumerable() where x.FolderClass == "IPF.Note" select x).Select(x => x).ToList();

                            foreach (Folder folderlist in AllSubFolders)
                            {
                                try
                                {
                                    // Folders are compared by UniqueId so that none is added
                                    // twice, including the Inbox itself.
                                    if (MailBoxFolders.Cast<Folder>().Where(fName => fName.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                    {
                                        MailBoxFolders.Add(folderlist);
                                    }
                                    // The folder is added before this extra FindFolders call. A
                                    // failure in the call is logged without removing the folder,
                                    // and the loop moves on.
                                    int tcount = folderlist.FindFolders(viewfolderss).TotalCount;
                                }
                                catch (Exception ex) {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName,"Getconversationreportinbox - subfolder", ex.Message);
                                }
                            }
                        }
                        // This searches the whole message-folder tree for mail folders and skips
                        // those whose lower-cased display name appears in deletedfoldername.
                        if (Valuestore.IsCustomfoldersIncluded)
                        {
                            List<string> deletedfoldername = new List<string>();
                            deletedfoldername.AddRange(new string[] { "inbox", "drafts", "sent items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings" });
                            Collection<Folder> SubMailboxFolders = new Collection<Folder>();
                            FolderView viewfolders = new FolderView(int.MaxValue);
                            viewfolders.Traversal = FolderTraversal.Deep;
                            List<Folder> AllSubFolders = (from x in Service.FindFolders(WellKnownFolderName.MsgFolderRoot, viewfolders).Folders.AsEnumerable() where x.FolderClass == "IPF.Note" select x).Select(x => x).ToList();

                            foreach (Folder folderlist in AllSubFolders)
                            {
                                try
                                {

                                    // The comparison lower-cases the display name. Because of
                                    // that, the all-lower-case entries in the list match names in
                                    // any case.
                                    if (!(deletedfoldername.Contains(folderlist.DisplayName.ToLower())))
                                    {
                                        if (MailBoxFolders.Cast<Folder>().Where(fName => fName.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                        {
                                            MailBoxFolders.Add(folderlist);
                                        }
                                    }

                                    int tcount = folderlist.FindFolders(viewfolders).TotalCount;
                                }
                                catch (Exception ex) {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName,"Getconversationreportinbox - subfolder", ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Errors from binding folders or impersonating stop the rest of the mailbox loop.
                // The finally block still runs.
                ActiveErrorLogWriter.WriteToLog(ModuleName,"Getconversationreportinbox - open", ex.Message);
            }
            finally
            {
                if (runspace != null)
                {
                    // The runspace is closed and disposed only while it is not already Closed. A
                    // runspace that is already Closed is left as it is.
                    if (runspace.RunspaceStateInfo.State != System.Management.Automation.Runspaces.RunspaceState.Closed)
                    {
                        runspace.Close();
                        runspace.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the report query from the last table name that GetTableNames returns and from
        /// that table's recipient fields. It then hands the query to one of two grid-fill methods.
        /// </summary>
        private void BuildAnalyticsQuery(System.Windows.Controls.DataGrid grd)
        {
            List<string> TableNames;
            string[] TblName = null;
            string[] RecipientFields;
            StringBuilder Fields = new StringBuilder("");
            StringBuilder Condition = new StringBuilder("");
            StringBuilder GroupFields = new StringBuilder("");
            string Aggregates = string.Empty;
            string DataBaseName;
            string AnalysisQuery = string.Empty;
            
            try
            {
                // The database name depends on Valuestore.TenantName, so each tenant's reports
                // read from their own database.
                DataBaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                // If any one of the three connections is null, all three are reopened through the
                // out parameters, which replaces any that already existed.
                if (connection == null || oledbconn == null || sqliteconn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication,
                        DataBaseName, out connection, out oledbconn, out sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }
                GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName,
                out TableNames);

                TblName = TableNames.ToArray();
                // The main table is the last name in the list. GetTableNames adds at most one
                // name, so this index is 0 whenever a name was found. With no match the index is
                // -1, the lookup throws, and the catch logs it without filling the grid.
                int MainTableIndex = TblName.Length - 1;
                string maintablename = TblName[MainTableIndex];
                string tablename = TblName[MainTableIndex];
                RecipientFields = GetFieldsForRecipientTableName(TblName[MainTableIndex], Valuestore.ReportId, Valuestore.ReportCategory);
                string TimeSlot = string.Empty;

                // The fields are joined with commas and no trailing comma. For example, fields A,
                // B, C become "A,B,C".
                for (int i = 0; i <= RecipientFields.Length - 1; i++)
                {
                    if (string.IsNullOrEmpty(Fields.ToString()))
                    {
                        Fields.Append(RecipientFields[i]);
                    }
                    else
                    {
                        Fields.Append("," + RecipientFields[i]);
                    }
                }
                // These report ids go to FillInboundOutboundGrid with an empty AnalysisQuery and
                // return early. No SELECT or filter is built for them here.
                if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound" || Valuestore.ReportId == "Mails_ON_Nw_Hours" || Valuestore.ReportId == "Conversation_Reports" || Valuestore.ReportId == "TeamsEventAnalyticsLstBoxItem")
                {
                    FillInboundOutboundGrid(AnalysisQuery, grd, connection, oledbconn, sqliteconn, Valuestore.DBType, maintablename, Fields.ToString());
                    return;
                }
                // For example, fields "A,B" with table tblRoomDetails_1 and the filter X='1'
                // produce "SELECT DISTINCT A,B FROM tblRoomDetails_1 WHERE (X='1')".
                AnalysisQuery = "SELECT DISTINCT " + Fields.ToString() + " FROM " + maintablename;

                // IsFiltered records whether a filter string came back. The parentheses keep any
                // OR inside the filter as a single condition.
                FilterQuery = this.GetFilterQuery(Valuestore.ReportId);
                if (string.IsNullOrEmpty(this.FilterQuery))
                    IsFiltered = false;
                else
                    IsFiltered = true;

                if (!string.IsNullOrEmpty(this.FilterQuery))
                {
                    AnalysisQuery = string.Format("{0} WHERE ({1})", AnalysisQuery, this.FilterQuery);
                }

                FillAnalyticsGrid(AnalysisQuery, grd, connection, oledbconn, sqliteconn, Valuestore.DBType, maintablename, Fields.ToString());
            }
            catch (Exception ex) {
                // Errors from the connection, the table lookup or the grid fill end up here. The
                // grid then stays as it was.
                ActiveErrorLogWriter.WriteToLog(ModuleName,"BuildAnalyticsQuery()", ex.Message);
            }
        }

        /// <summary>
        /// Maps a report category and id to the tables that hold its data. The list is never null,
        /// but it is empty for any pair not listed here. ReportName is not consulted.
        /// </summary>
        private void GetTableNames(string ReportId, string ReportCategory, string ReportName,
            out List<string> TableNames)
        {
            TableNames = new List<string>();
            // A known category with an id it does not list also returns an empty list.
            if (ReportCategory == "lstMailVolumeReport")
            {
                if (ReportId == "mailinbound" || ReportId == "mailoutbound" || ReportId == "mailinoutbound")
                {
                    TableNames.Add("tblInboundOutboundVolume");
                }
            }
            else if(ReportCategory=="lstteamsanalytics")
            {
                if (ReportId == "TeamsEventAnalyticsLstBoxItem")
                    TableNames.Add("tblEventAnalyticsVolume");
            }
            else if (ReportCategory == "lstResourceMailbox")
            {
                switch (ReportId)
                {
                    case "lbiRoomGeneral":
                        TableNames.Add("tblRoomDetails_1");
                        break;
                    case "lbiRoomUsage":
                        TableNames.Add("tblRoomEvents_1");
                        break;
                    case "lbiRoomTopUsers":
                        TableNames.Add("tblTopUsersONResourceMailBox");
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
