/*
 * Collects, for each selected distribution group, the messages that its members received through
 * the group and saves them to a database table. EnumerateDistributionInboundGroup opens the
 * configured database, creates the result table on first use or reads the highest session number,
 * then walks the latest cached member list of each group and searches each member's Inbox through
 * Exchange Web Services, impersonating that member where allowed. SubFolderEnumeration repeats the
 * search in every folder below the Inbox and appends to the same DataTable, and StoreValue applies
 * the date rule in mainDateVal to decide whether a message is kept. Rows are written in one batch
 * at the end and the grid is refilled, with progress text sent to the UI through the dispatcher
 * throughout.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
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
        /// Runs the whole collection for one refresh: database preparation, per-group and
        /// per-member mailbox searches, then a single write. Any exception that escapes the inner
        /// handlers is logged here, and the finally block always clears IsRunning, so a failed run
        /// still lets a new one start.
        /// </summary>
        private async System.Threading.Tasks.Task EnumerateDistributionInboundGroup(string UserName, string Password)
        {
            try
            {
                try
                {
                    // This first status message is awaited, so "Connecting to the Service..." is
                    // queued on the UI thread before the Exchange connection is built. A failure
                    // here is only logged and does not stop the run.
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Connecting to the Service...");
                    }));
                }
                catch (Exception exSub)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionInboundGroup", exSub.Message);
                }

                // One ExchangeService instance is reused for every member. Its ImpersonatedUserId
                // and X-AnchorMailbox header are changed per member further down, so the order of
                // those assignments matters.
                ExchangeService service = await GetExchangeService();
                object sqlConnection;
                object tempValue = "";

                // dbType is filled in by GetDBConnection through the ref argument and selects the
                // provider for every query below: 0 is OleDb, 1 is SqlClient and 2 is SQLite.
                short dbType = 0;

                string tblName = "GetDistributionInbound_tbl";

                DataTable grdMember = new DataTable();
                string strMember;

                sqlConnection = GetDBConnection(ref dbType);

                // One timestamp is taken for the whole run and stored in every row's "Refreshed
                // On" column. The same value is later passed to FillDistributionInbound. It is
                // formatted with the invariant culture so ConvertValueToDbtype gets the same
                // month/day order whatever the machine's regional settings.
                DateTime dtTablesNow = DateTime.Now;
                var TimesNow = ConvertValueToDbtype(dtTablesNow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                if (dbType == 0)
                {
                    // Only the connection returned by GetDBConnection is real here. The other two
                    // connection objects are new and unopened; they are built so that
                    // DoesTableExistInDatabase receives all three arguments, and the final
                    // argument matches dbType.
                    OleDbConnection objAccConnection = (OleDbConnection)sqlConnection;
                    SqlConnection objSqlConnection = new SqlConnection();
                    SQLiteConnection objSqliteConnection = new SQLiteConnection();

                    if (DoesTableExistInDatabase(tblName, objSqlConnection, objAccConnection, objSqliteConnection, 0) == false)
                    {
                        // The Access schema uses LONGTEXT for text and datetime for the four date
                        // columns. The column names match the DataTable built below, which is what
                        // lets the collected rows be written back under the same names.
                        using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE [" + tblName + "] ([Group Name] LONGTEXT, [Display Name] LONGTEXT, [Mail Address] LONGTEXT, [Subject] LONGTEXT, [From] LONGTEXT, [To] LONGTEXT, [Received Date] datetime, [Sent Date] datetime, [Folder Name] LONGTEXT, [Folder Path] LONGTEXT, [Size(KB)] LONGTEXT, [HasAttachments] LONGTEXT, [Last Modified Date] datetime, [Last Modified By] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", objAccConnection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // When the table already exists, the highest SessionID stored so far is
                        // read so this run can take the next number. On a newly created table the
                        // query is skipped and tempValue stays an empty string.
                        using (OleDbCommand objCmd = new OleDbCommand("select MAX([SessionID]) from " + tblName, objAccConnection))
                        {
                            tempValue = objCmd.ExecuteScalar();
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection objSqlConnection = (SqlConnection)sqlConnection;
                    OleDbConnection objAccConnection = new OleDbConnection();
                    SQLiteConnection objSqliteConnection = new SQLiteConnection();

                    if (DoesTableExistInDatabase(tblName, objSqlConnection, objAccConnection, objSqliteConnection, 1) == false)
                    {
                        // Same sixteen columns as the Access branch, expressed as nullable
                        // nvarchar(max), datetime and int for SQL Server.
                        using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + tblName + " ([Group Name] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, [Mail Address][nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [From] [nvarchar](max) NULL, [To] [nvarchar](max) NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar](max) NULL, [Folder Path] [nvarchar](max) NULL, [Size(KB)] [nvarchar](max) NULL, [HasAttachments] [nvarchar](max) NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", objSqlConnection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand objCmd = new SqlCommand("select MAX([SessionID]) from " + tblName, objSqlConnection))
                        {
                            tempValue = objCmd.ExecuteScalar();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection objSqliteConnection = (SQLiteConnection)sqlConnection;
                    OleDbConnection objAccConnection = new OleDbConnection();
                    SqlConnection objSqlConnection = new SqlConnection();

                    if (DoesTableExistInDatabase(tblName, objSqlConnection, objAccConnection, objSqliteConnection, 2) == false)
                    {
                        // SQLite variant of the same schema. The bracketed types are accepted as
                        // declared type names, and every column allows NULL.
                        using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + tblName + " ([Group Name] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Mail Address][nvarchar] NULL, [Subject] [nvarchar] NULL, [From] [nvarchar] NULL, [To] [nvarchar] NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Size(KB)] [nvarchar] NULL, [HasAttachments] [nvarchar] NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", objSqliteConnection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand objCmd = new SQLiteCommand("select MAX([SessionID]) from " + tblName, objSqliteConnection))
                        {
                            tempValue = objCmd.ExecuteScalar();
                        }
                    }
                }

                // Derives this run's session number. If MAX returned 7, sesID becomes 8. An
                // existing but empty table makes MAX return DBNull, whose ToString is an empty
                // string, so that case and the newly created table both start at 1.
                if (tempValue.ToString() != "")
                {
                    sesID = int.Parse(tempValue.ToString());
                    sesID++;
                }
                else
                {
                    sesID = 1;
                }

                // Rows from every group and member accumulate in this one table and are written
                // only after all groups are processed. Only SessionID is typed as int; every other
                // column is a string, so dates and sizes are kept as text until WritetoDatabase
                // handles them.
                DataTable grdTable = new System.Data.DataTable();
                grdTable.Columns.Add("Group Name");
                grdTable.Columns.Add("Display Name");
                grdTable.Columns.Add("Mail Address");
                grdTable.Columns.Add("Subject");
                grdTable.Columns.Add("From");
                grdTable.Columns.Add("To");
                grdTable.Columns.Add("Received Date");
                grdTable.Columns.Add("Sent Date");
                grdTable.Columns.Add("Folder Name");
                grdTable.Columns.Add("Folder Path");
                grdTable.Columns.Add("Size(KB)");
                grdTable.Columns.Add("HasAttachments");
                grdTable.Columns.Add("Last Modified Date");
                grdTable.Columns.Add("Last Modified By");
                grdTable.Columns.Add("SessionID");
                grdTable.Columns["SessionID"].DataType = typeof(int);

                grdTable.Columns.Add("Refreshed On");

                // Each entry of dicSelection is one selected group. Its Value is used as the
                // group's object type in the member cache, as the recipient text to search for,
                // and as the "Group Name" column, while its Key goes into the "To" column.
                foreach (var grpChoice in dicSelection)
                {
                    // A cancel request only calls CancelProcess. The loop actually stops once
                    // isEnded becomes true, and rows already collected are still written after the
                    // loop.
                    if (objStatusUpdater.IsCancelRequested == true)
                        objStatusUpdater.CancelProcess();
                    if (isEnded == true)
                        break;

                    try
                    {
                        // grdMember is reused for every group, so it is cleared first. Without
                        // this, addresses from earlier groups would also be searched for the
                        // current group.
                        grdMember.Clear();

                        if (dbType == 0)
                        {
                            OleDbConnection objAccConnection = (OleDbConnection)sqlConnection;

                            // Reads the member addresses of this group from the most recent cache
                            // session only: the subquery picks the highest Session Index in
                            // Cache_GroupUsers. OleDb binds parameters by position through the ?
                            // placeholder, so the name given to the parameter is not used in the
                            // SQL.
                            using (OleDbCommand cmd = new OleDbCommand("select [E-mail Address] from [Cache_GroupUsers] where [Session Index] IN (select MAX([Session Index]) from [Cache_GroupUsers]) and [ObjectType] = ?", objAccConnection))
                            {
                                cmd.Parameters.AddWithValue("@ObjectType", grpChoice.Value);
                                using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                                {
                                    da.Fill(grdMember);
                                }
                            }
                        }
                        else if (dbType == 1)
                        {
                            SqlConnection objSqlConnection = (SqlConnection)sqlConnection;

                            using (SqlCommand cmd = new SqlCommand("select [E-mail Address] from [Cache_GroupUsers] where [Session Index] IN (select MAX([Session Index]) from [Cache_GroupUsers]) and [ObjectType] = @ObjectType", objSqlConnection))
                            {
                                cmd.Parameters.AddWithValue("@ObjectType", grpChoice.Value);
                                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                                {
                                    da.Fill(grdMember);
                                }
                            }
                        }
                        else if (dbType == 2)
                        {
                            SQLiteConnection objSqliteConnection = (SQLiteConnection)sqlConnection;

                            using (SQLiteCommand cmd = new SQLiteCommand("select [E-mail Address] from [Cache_GroupUsers] where [Session Index] IN (select MAX([Session Index]) from [Cache_GroupUsers]) and [ObjectType] = @ObjectType", objSqliteConnection))
                            {
                                cmd.Parameters.AddWithValue("@ObjectType", grpChoice.Value);
                                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                                {
                                    da.Fill(grdMember);
                                }
                            }
                        }

                        // Duplicate addresses are removed so each member's mailbox is searched
                        // once per group. lstMailValue.Count is the total shown in the progress
                        // text.
                        List<string> lstMailValue = (from x in grdMember.AsEnumerable() select x.Field<string>("E-mail Address")).Distinct().ToList();
                        int myCount = 0;
                        foreach (string mailID in lstMailValue)
                        {
                            if (objStatusUpdater.IsCancelRequested == true)
                                objStatusUpdater.CancelProcess();
                            if (isEnded == true)
                                break;

                            // myCount is the one-based position of the current member and feeds
                            // only the progress message.
                            myCount = myCount + 1;

                            try
                            {
                                // Unlike the first status update, this BeginInvoke is not awaited.
                                // The message is queued while the search continues on this thread,
                                // and the lambda captures mailID, myCount and the group for
                                // display.
                                this.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new Action(() =>
                                {
                                    // The progress text shows only the part of the address before
                                    // '@', for example "Processing: jsmith (3/12) from Sales.".
                                    objStatusUpdater.OnProcessStatusUpdate(String.Concat("Processing: ", mailID.Split(new char[] { '@' })[0].ToString(), " (", myCount, "/", lstMailValue.Count, ") from ", grpChoice.Value, "."));
                                }));
                            }
                            catch (Exception exSub)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionInboundGroup", exSub.Message);
                            }

                            try
                            {
                                // Impersonation applies only when CheckImpersonation allows it for
                                // this mailbox. Otherwise ImpersonatedUserId is reset to null, so
                                // the previous member's identity does not carry over to the next
                                // one, and a member other than the signed-in account is skipped.
                                if (CheckImpersonation(service, mailID) == true)
                                {
                                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailID);
                                    try
                                    {
                                        // The header is removed before being added so the service
                                        // never holds two X-AnchorMailbox values from successive
                                        // members. Any exception from these two calls is ignored,
                                        // and impersonation stays set either way.
                                        service.HttpHeaders.Remove("X-AnchorMailbox");
                                        service.HttpHeaders.Add("X-AnchorMailbox", mailID);
                                    }
                                    catch { }
                                }
                                else
                                {
                                    service.ImpersonatedUserId = null;
                                    if (!string.Equals(mailID, UserName, StringComparison.OrdinalIgnoreCase))
                                        continue;
                                }

                                string userPath = string.Empty;
                                // PR_FOLDER_PATH is requested as an extended property along with
                                // the first-class properties, both for the Inbox folder and for
                                // each item in the view.
                                ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);

                                PropertySet psITEM = new PropertySet(BasePropertySet.FirstClassProperties);
                                psITEM.Add(PR_FOLDER_PATH);

                                // Only the Inbox of the current mailbox, impersonated or not, is
                                // searched at this level. Folders below it are handled by
                                // SubFolderEnumeration.
                                Folder targetFolder = Folder.Bind(service, WellKnownFolderName.Inbox, psITEM);
                                int offset = 0;
                                // A single page of up to 1000 items starting at offset 0 is
                                // requested. No further pages are fetched, so at most 1000 Inbox
                                // items are examined per member and group.
                                ItemView view = new ItemView(1000, offset);
                                PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);
                                props.Add(PR_FOLDER_PATH);
                                view.PropertySet = props;

                                // The server-side filter matches any item whose display-to text
                                // contains the group value as a substring. The results are then
                                // narrowed on the client to items whose DisplayTo equals the group
                                // value exactly, so a message addressed to the group together with
                                // other recipients is not counted at this level.
                                SearchFilter searchFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, grpChoice.Value);

                                FindItemsResults<Item> findResults = targetFolder.FindItems(searchFilter, view);
                                // TotCount is a deferred LINQ query, so TotCount.Count() is
                                // evaluated inside each progress update and gives the number of
                                // exact matches shown as "of N".
                                var TotCount = from x in findResults.AsEnumerable() where x.DisplayTo == grpChoice.Value select x;

                                int subCount = 0;
                                foreach (Item item in (from x in findResults.AsEnumerable() where x.DisplayTo == grpChoice.Value select x))
                                {
                                    subCount = subCount + 1;

                                    try
                                    {
                                        this.Dispatcher.BeginInvoke(
                                                DispatcherPriority.Normal,
                                                new Action(() =>
                                                {
                                                    // The item-level progress line adds "Current Item: n
                                                    // of N" on a second line below the member line.
                                                    objStatusUpdater.OnProcessStatusUpdate(String.Concat("Processing: ", mailID.Split(new char[] { '@' })[0].ToString(), " (", myCount, "/", lstMailValue.Count, ") from ", grpChoice.Value, ". \nCurrent Item: ", subCount, " of ", TotCount.Count()));
                                                }));
                                    }
                                    catch (Exception exSub)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionInboundGroup", exSub.Message);
                                    }

                                    try
                                    {
                                        DataRow grdRow = grdTable.NewRow();
                                        // Items that are not email messages give null here. The
                                        // next line that reads from email then throws, the
                                        // exception is logged under "- I" and only that item is
                                        // skipped.
                                        EmailMessage email = item as EmailMessage;

                                        grdRow["Group Name"] = grpChoice.Value;
                                        grdRow["Display Name"] = email.ReceivedRepresenting.Name;
                                        grdRow["Mail Address"] = mailID;

                                        grdRow["Folder Name"] = targetFolder.DisplayName;
                                        // For Inbox items the path is built from the folder's
                                        // display name with a leading backslash, instead of
                                        // reading PR_FOLDER_PATH as the subfolder code does.
                                        grdRow["Folder Path"] = "\\" + targetFolder.DisplayName;
                                        grdRow["From"] = email.From.Name.ToString();
                                        grdRow["To"] = grpChoice.Key;

                                        try
                                        {
                                            // Single quotes in the subject are doubled before
                                            // storing. A null subject throws inside this try,
                                            // which leaves the Subject cell empty without losing
                                            // the row.
                                            grdRow["Subject"] = email.Subject.Replace("'", "''");
                                        }
                                        catch (Exception) { }

                                        // The size is converted from bytes to kilobytes and
                                        // rounded to two decimals; for example 2560 bytes gives
                                        // 2.5.
                                        grdRow["Size(KB)"] = Math.Round(email.Size / 1024.0, 2);
                                        grdRow["HasAttachments"] = email.HasAttachments.ToString();
                                        // The three date columns hold the local-time ToString
                                        // text, which depends on the current culture.
                                        grdRow["Received Date"] = email.DateTimeReceived.ToLocalTime().ToString();
                                        grdRow["Sent Date"] = email.DateTimeSent.ToLocalTime().ToString();
                                        grdRow["Last Modified Date"] = email.LastModifiedTime.ToLocalTime().ToString();
                                        grdRow["Last Modified By"] = email.LastModifiedName;
                                        grdRow["SessionID"] = sesID;

                                        grdRow["Refreshed On"] = TimesNow;
                                        // The row is created and filled first but only added to
                                        // the table when StoreValue accepts its received date, so
                                        // messages outside the chosen date rule are dropped.
                                        if (StoreValue(email.DateTimeReceived) == true)
                                        {
                                            grdTable.Rows.Add(grdRow);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionInboundGroup - I", ex.Message);
                                    }
                                }

                                // Enumerate SubFolders 
                                if (targetFolder.ChildFolderCount > 0)
                                {
                                    // Subfolders are searched only when the Inbox reports
                                    // children. grdTable is passed by ref so the helper appends to
                                    // the same table, and it receives the same session number and
                                    // timestamp so its rows match the Inbox rows.
                                    SubFolderEnumeration(service, targetFolder, ref grdTable, searchFilter, grpChoice.Value, mailID, grpChoice.Key, sesID, TimesNow);
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionInboundGroup - II", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionInboundGroup", ex.Message);
                    }
                }

                // When rows were collected they are written in one batch, and the grid is then
                // reloaded for this run's timestamp. Otherwise RecordNotAvailable is called and
                // nothing is written.
                if (grdTable.Rows.Count > 0)
                {
                    try
                    {
                        this.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Storing Records into Database.");
                            }));
                    }
                    catch (Exception exSub)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateConversation", exSub.Message);
                    }

                    WritetoDatabase(sqlConnection, grdTable, tblName);
                    FillDistributionInbound(TimesNow, "");
                }
                else
                {
                    RecordNotAvailable();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionInboundGroup-1", ex.Message);
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// Searches every folder beneath myFolder with the caller's filter and adds a row for each
        /// accepted message. Errors are logged per item under "- I" or for the whole search under
        /// "- II", and are never thrown to the caller.
        /// </summary>
        private void SubFolderEnumeration(ExchangeService service, Folder myFolder, ref DataTable grdTable, SearchFilter srchfilter, string strSearch, string mailAddress, string ToAddress, int SessionId, object TimesNow)
        {
            try
            {
                // Queued without waiting, like the other progress messages. The text names the
                // member address and the group being searched.
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Processing subfolders of " + mailAddress + " from " + strSearch);
                    }));
            }
            catch (Exception exSub)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration", exSub.Message);
            }

            try
            {
                ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
                int offset = 0;

                ItemView view = new ItemView(1000, offset);
                PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);
                props.Add(PR_FOLDER_PATH);
                view.PropertySet = props;

                // Deep traversal returns all folders at any depth below myFolder in one call,
                // limited to 1000 folders by the view size.
                FolderView foldView = new FolderView(1000);
                foldView.Traversal = FolderTraversal.Deep;

                // PR_FOLDER_PATH is requested for each folder so the stored path can come from the
                // server instead of being built from display names.
                PropertySet foldProps = new PropertySet(BasePropertySet.FirstClassProperties);
                foldProps.Add(PR_FOLDER_PATH);
                foldView.PropertySet = foldProps;

                foreach (var childFolder in myFolder.FindFolders(foldView))
                {
                    // The same view object, with up to 1000 items at offset 0, is reused for every
                    // folder, so at most 1000 matching items are read per folder. Unlike the Inbox
                    // code, no exact DisplayTo comparison follows, so any item matched by the
                    // substring filter becomes a row.
                    foreach (var item in childFolder.FindItems(srchfilter, view))
                    {
                        try
                        {
                            DataRow grdRow = grdTable.NewRow();
                            EmailMessage email = item as EmailMessage;

                            grdRow["Group Name"] = strSearch;
                            grdRow["Display Name"] = email.ReceivedRepresenting.Name;
                            grdRow["Mail Address"] = mailAddress;

                            grdRow["Folder Name"] = childFolder.DisplayName;
                            object prop;
                            // If the folder did not return PR_FOLDER_PATH, an empty string is
                            // stored so the column is never left unset.
                            if (childFolder.TryGetProperty(PR_FOLDER_PATH, out prop))
                            {
                                // found the FolderPath 
                                grdRow["Folder Path"] = prop;
                            }
                            else
                            {
                                grdRow["Folder Path"] = "";
                            }

                            grdRow["From"] = email.From.Name.ToString();
                            grdRow["To"] = ToAddress;

                            try
                            {
                                // Single quotes are doubled as in the Inbox code. A null subject
                                // is caught and leaves the cell empty.
                                grdRow["Subject"] = email.Subject.Replace("'", "''");
                            }
                            catch (Exception) { }

                            grdRow["Size(KB)"] = Math.Round(email.Size / 1024.0, 2);
                            grdRow["HasAttachments"] = email.HasAttachments.ToString();
                            grdRow["Received Date"] = email.DateTimeReceived.ToLocalTime().ToString();
                            grdRow["Sent Date"] = email.DateTimeSent.ToLocalTime().ToString();
                            grdRow["Last Modified Date"] = email.LastModifiedTime.ToLocalTime().ToString();
                            grdRow["Last Modified By"] = email.LastModifiedName;
                            // Holds the caller's session number, so every row of a run, whether
                            // from the Inbox or a subfolder, shares one SessionID.
                            grdRow["SessionId"] = SessionId;

                            grdRow["Refreshed On"] = TimesNow;
                            // As in the Inbox code, the row is kept only when StoreValue accepts
                            // the received date.
                            if (StoreValue(email.DateTimeReceived) == true)
                            {
                                grdTable.Rows.Add(grdRow);
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - I", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - II", ex.Message);
            }
        }

        /// <summary>
        /// Decides from the first entry of mainDateVal whether a received date falls inside the
        /// user's chosen range. The entry's Value names the rule and its Key holds the date text.
        /// Only the first entry is read, and bounds are inclusive in every case.
        /// </summary>
        private bool StoreValue(DateTime dTimeObj)
        {
            bool bTemp = false;

            // "On or before" keeps dates up to and including the single date in the Key, and "On
            // or after" keeps dates from that date onward.
            if (mainDateVal.FirstOrDefault().Value.ToString() == "On or before")
            {
                if (dTimeObj <= Convert.ToDateTime(mainDateVal.FirstOrDefault().Key))
                {
                    bTemp = true;
                }
            }
            else if (mainDateVal.FirstOrDefault().Value.ToString() == "On or after")
            {
                if (dTimeObj >= Convert.ToDateTime(mainDateVal.FirstOrDefault().Key))
                {
                    bTemp = true;
                }
            }
            else
            {
                // Any other rule is treated as a range. The Key holds two dates joined by '&',
                // such as "A&B". A date is kept only when it is at or after A and at or before B,
                // and it is checked against B only after passing A.
                if (dTimeObj >= Convert.ToDateTime(mainDateVal.FirstOrDefault().Key.Split(new char[] { '&' })[0].ToString()))
                {
                    if (dTimeObj <= Convert.ToDateTime(mainDateVal.FirstOrDefault().Key.Split(new char[] { '&' })[1].ToString()))
                    {
                        bTemp = true;
                    }
                }
            }
            // The result stays false unless one of the comparisons succeeded.
            return bTemp;
        }
    }
}
