/*
 * Builds a cache of who may send as, or on behalf of, the mailbox or group chosen in
 * PgConversationInitial.strUserSelection, and later turns that cache into a lookup map for the
 * user report. GenerateSendAsUsers loads the newest cached mailboxes and groups from one of three
 * database providers, or rebuilds the mailbox cache through GenerateAnayticsMailbox when it is
 * empty. It then queries Exchange through PowerShell and writes the direct Send As entries to
 * Cache_SendAsUsers. After that it calls either the distribution-group helper or the
 * shared-mailbox helper, which reuse the same PowerShell object, runspace and result table, and it
 * writes their rows as well. BuildUserMap and ExportUserReport read those tables back to map mail
 * addresses to display names for export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using ExchangeMailExtractor;
using ExchgTaskRunner;
using IxneVio;
using Microsoft.SharePoint.Client;
using Microsoft.Exchange.WebServices.Data;
using Task = System.Threading.Tasks.Task;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        #region Import SendAsUsers

        /// <summary>
        /// strParent selects which follow-up collection runs ("Distributed" or "Shared") and also
        /// fills the Notation column of the direct rows. Every failure ends in the outer catch,
        /// which logs it, so callers never see an exception.
        /// </summary>
        public void GenerateSendAsUsers(string strParent)
        {
            try
            {
                short conType = 0;
                DataTable grdTable = new DataTable();
                DataTable dtGroup = new DataTable();
                // The selection string must contain a '%'. Without one, Split('%')[1] throws, the
                // outer catch logs it, and nothing is written.
                string srctype = PgConversationInitial.strUserSelection.Split('%')[0].Trim();
                string srclabel = PgConversationInitial.strUserSelection.Split('%')[1].Trim();
                // groupSMTP is the last "[VSS]" segment of the part before '%'. For example,
                // "Group[VSS]sales" gives "sales", and a string with no "[VSS]" is used whole.
                string groupSMTP = srctype.Split(new string[] { "[VSS]" }, StringSplitOptions.None).LastOrDefault();
                // conType picks the provider: 0 is OleDb, 1 is SqlClient and 2 is SQLite. Any
                // other value leaves both tables empty, which then triggers the mailbox rebuild
                // below.
                object Connection = GetDatabaseSettings(ref conType);
                if (conType == 0)
                {
                    // The subquery keeps only the rows of the highest Session Index, so older
                    // snapshots in the same table are ignored.
                    using (OleDbCommand Command = new OleDbCommand("select * from Cache_Analytics_Mailbox where [Session Index] IN (select MAX([Session Index]) from Cache_Analytics_Mailbox)", (Connection as OleDbConnection)))
                    {
                        using (OleDbDataAdapter Adapter = new OleDbDataAdapter(Command))
                        {
                            Adapter.Fill(grdTable);
                        }
                    }
                    using (OleDbCommand Command = new OleDbCommand("select * from Cache_AllGroups where [Session Index] IN (select MAX([Session Index]) from Cache_AllGroups)", (Connection as OleDbConnection)))
                    {
                        using (OleDbDataAdapter Adapter = new OleDbDataAdapter(Command))
                        {
                            Adapter.Fill(dtGroup);
                        }
                    }
                }
                else if (conType == 1)
                {
                    using (SqlCommand Command = new SqlCommand("select * from Cache_Analytics_Mailbox where [Session Index] IN (select MAX([Session Index]) from Cache_Analytics_Mailbox)", (Connection as SqlConnection)))
                    {
                        using (SqlDataAdapter Adapter = new SqlDataAdapter(Command))
                        {
                            Adapter.Fill(grdTable);
                        }
                    }
                    using (SqlCommand Command = new SqlCommand("select * from Cache_AllGroups where [Session Index] IN (select MAX([Session Index]) from Cache_AllGroups)", (Connection as SqlConnection)))
                    {
                        using (SqlDataAdapter Adapter = new SqlDataAdapter(Command))
                        {
                            Adapter.Fill(dtGroup);
                        }
                    }
                }
                else if (conType == 2)
                {
                    using (SQLiteCommand Command = new SQLiteCommand("select * from Cache_Analytics_Mailbox where [Session Index] IN (select MAX([Session Index]) from Cache_Analytics_Mailbox)", (Connection as SQLiteConnection)))
                    {
                        using (SQLiteDataAdapter Adapter = new SQLiteDataAdapter(Command))
                        {
                            Adapter.Fill(grdTable);
                        }
                    }
                    using (SQLiteCommand Command = new SQLiteCommand("select * from Cache_AllGroups where [Session Index] IN (select MAX([Session Index]) from Cache_AllGroups)", (Connection as SQLiteConnection)))
                    {
                        using (SQLiteDataAdapter Adapter = new SQLiteDataAdapter(Command))
                        {
                            Adapter.Fill(dtGroup);
                        }
                    }
                }

                // With no cached mailboxes, the mailbox list is rebuilt from Exchange under
                // session index 1. grdTable is passed by ref, so the rows arrive in this table and
                // are also written to Cache_Analytics_Mailbox.
                if (grdTable.Rows.Count == 0)
                {
                    GenerateAnayticsMailbox(1, Connection, conType, ref grdTable);
                }

                ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                // This PowerShell object and runspace are shared with both helper methods. Each
                // call replaces ps.Commands before Invoke, so the commands run one after another
                // on one runspace, and the finally below disposes them only after all of them.
                PowerShell ps = PowerShell.Create();
                Runspace Rs = GetServiceRunspace();
                try
                {
                PSCommand Cmd = new PSCommand();
                // ResultSize "unlimited" returns every permission entry on the target rather than
                // a default-sized page.
                Cmd.AddCommand("Get-RecipientPermission");
                Cmd.AddParameter("Identity", groupSMTP);
                Cmd.AddParameter("ResultSize", "unlimited");
                ps.Commands = Cmd;
                ps.Runspace = Rs;
                System.Collections.ObjectModel.Collection<PSObject> PSOutput = ps.Invoke();
                // These column names are the ones the helpers fill and that BuildUserMap later
                // reads ("Mail Address", "User Name"), so renaming any of them means changing all
                // three places.
                DataTable dtSendAsUsers = new DataTable();
                #region Create Datatable
                dtSendAsUsers.Columns.Add("User Name");
                dtSendAsUsers.Columns.Add("Mail Address");
                dtSendAsUsers.Columns.Add("Identity");
                dtSendAsUsers.Columns.Add("Group Name");
                dtSendAsUsers.Columns.Add("Relation");
                dtSendAsUsers.Columns.Add("Notation");
                #endregion
                foreach (PSObject psobj in PSOutput)
                {
                    try
                    {
                        // Entries for the mailbox's own SELF account and inherited entries are
                        // dropped. IsInherited is compared as the lowercase string "false", so any
                        // value whose text is not "false" is treated as inherited.
                        if (!psobj.Properties["Trustee"].Value.ToString().Contains("NT AUTHORITY\\SELF") && psobj.Properties["IsInherited"].Value.ToString().ToLower() == "false")
                        {
                            // This takes the trustee's cached row whose sixth column is "UserMailbox"
                            // or "Mailbox " (with a trailing space). If none matches, rowPermit is
                            // null and the indexer throws. The catch below then logs the entry and
                            // skips it without stopping the loop.
                            string trustee = psobj.Properties["Trustee"].Value.ToString();
                            DataRow rowPermit = grdTable.AsEnumerable().Where(x => (x[5].ToString() == "UserMailbox" || x[5].ToString() == "Mailbox ") && MatchesMailboxRow(x, trustee)).FirstOrDefault();
                            DataRow row = dtSendAsUsers.NewRow();
                            #region Add Details to datarow
                            // Column 0 is Display Name and column 3 is Alias when grdTable was
                            // built by GenerateAnayticsMailbox, so the alias ends up in the
                            // "Identity" column of this table.
                            row["User Name"] = rowPermit[0];
                            row["Mail Address"] = psobj.Properties["Trustee"].Value;
                            row["Identity"] = rowPermit[3];
                            row["Group Name"] = psobj.Properties["Identity"].Value;
                            row["Relation"] = "Direct";
                            row["Notation"] = strParent;
                            #endregion
                            dtSendAsUsers.Rows.Add(row);
                            dtSendAsUsers.AcceptChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GenerateSendAsUsers - I", ex.Message);
                    }
                }
                // The first write stores only the direct entries. Rows.Clear then empties the
                // table but keeps its columns, so the second write holds only the rows the helper
                // gathers. If strParent matches neither branch, that second write receives a table
                // with no rows.
                WriteToDatabase(Connection, dtSendAsUsers, "Cache_SendAsUsers");
                dtSendAsUsers.Rows.Clear();
                if (strParent == "Distributed")
                {
                    // The visited set is reset for each run so that groups seen in an earlier call
                    // do not stop nested groups from being followed now.
                    visitedSendOnGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // srclabel is passed as a "[VSS]"-separated list of group names, which the
                    // helper splits and may extend recursively.
                    CollectDistributionGroupPermissions(ps, Rs, srclabel, dtGroup, ref dtSendAsUsers, grdTable);
                }
                else if (strParent == "Shared")
                {
                    CollectSharedMailboxPermissions(ps, Rs, srclabel, ref dtSendAsUsers, grdTable);
                }
                WriteToDatabase(Connection, dtSendAsUsers, "Cache_SendAsUsers");
                }
                finally
                {
                    //Close Powershell Objects
                    if (Rs != null)
                    {
                        // The runspace is closed even when a command fails. The exception still
                        // reaches the outer catch after this finally runs.
                        Rs.Close();
                        Rs.Dispose();
                    }
                    ps.Dispose();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GenerateSendAsUsers - I", ex.Message);
            }
        }

        /// <summary>
        /// Gathers on-behalf-of senders for each listed distribution group and adds one row per
        /// token that matches a cached user mailbox. Tokens that match no mailbox but name a cached
        /// group are collected into a new "[VSS]" list and handled by a recursive call once the
        /// current group is finished. All rows go into the caller's dtSendAsUsers.
        /// </summary>
        private void CollectDistributionGroupPermissions(PowerShell ps, Runspace Rs, string srclabel, DataTable dtGroup, ref DataTable dtSendAsUsers, DataTable grdTable)
        {
            foreach (string splitSendOn in srclabel.Split(new string[] { "[VSS]" }, StringSplitOptions.None))
            {
                // The group is marked visited before it is queried, so a nested group that refers
                // back to it is not queued again. The name is trimmed because recursive lists
                // carry a trailing space, and the set ignores case.
                visitedSendOnGroups.Add(splitSendOn.Trim());
                PSCommand Cmd1 = new PSCommand();
                Cmd1.AddCommand("Get-DistributionGroup");
                Cmd1.AddParameter("Identity", splitSendOn);
                ps.Commands = Cmd1;
                ps.Runspace = Rs;
                // Invoke sits outside the try below. An error from the cmdlet, including one
                // caused by the empty final segment of a recursive list, leaves this method and
                // stops the remaining groups. It is logged by GenerateSendAsUsers.
                System.Collections.ObjectModel.Collection<PSObject> PSOutput1 = ps.Invoke();
                try
                {
                    // If the cmdlet returned nothing, PSOutput1[0] throws. A null
                    // GrantSendOnBehalfTo throws at ToString. Either way the catch below logs it
                    // and the loop moves on to the next group.
                    string split = PSOutput1[0].Properties["GrantSendOnBehalfTo"].Value.ToString();
                    string strValue = string.Empty;
                    // The property's string form is treated as space-separated tokens. Consecutive
                    // spaces produce empty tokens, which go through the same lookup.
                    foreach (string split1 in split.Split(' '))
                    {
                        try
                        {
                            // A token that matches no user mailbox row leaves rowPermit null. The
                            // indexer below then throws, which sends the token to the catch that
                            // tests it as a nested group.
                            DataRow rowPermit = grdTable.AsEnumerable().Where(x => (x[5].ToString() == "UserMailbox" || x[5].ToString() == "Mailbox ") && MatchesMailboxRow(x, split1)).FirstOrDefault();
                            DataRow row = dtSendAsUsers.NewRow();
                            #region Add Details to datarow
                            row["User Name"] = rowPermit[0];
                            // Here the mail address comes from the cached row's "E-mail Address"
                            // column by name, while the direct path stores the trustee string
                            // itself.
                            row["Mail Address"] = rowPermit["E-mail Address"];
                            row["Identity"] = rowPermit[3];
                            row["Group Name"] = splitSendOn;
                            row["Relation"] = "Direct";
                            row["Notation"] = "Distributed";
                            #endregion
                            dtSendAsUsers.Rows.Add(row);
                            dtSendAsUsers.AcceptChanges();
                        }
                        catch (Exception)
                        {
                            // Each failed token naming a cached group not yet visited adds "name [VSS]"
                            // to strValue. For example, tokens
                            // g1 and g2 give "g1 [VSS]g2 [VSS]", which the next call splits into
                            // "g1 ", "g2 " and a final empty entry.
                            try
                            {
                                // The token is appended only when this lookup finds a group.
                                DataRow rowGroup = dtGroup.AsEnumerable().Where(x => x[3].ToString().ToLower() == split1.ToLower()).FirstOrDefault();
                                // HashSet.Add both tests and marks the name. Because of the && it
                                // runs only for tokens found in dtGroup, whose fourth column is
                                // compared in lowercase, so each cached group is appended once per
                                // run.
                                if (rowGroup != null && visitedSendOnGroups.Add(split1))
                                {
                                    strValue += split1 + " [VSS]";
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                    // The recursion stops only when a pass has no failing tokens, or only a lone
                    // "[VSS]". Each group is queued at most once, so the recursion ends.
                    if (!string.IsNullOrEmpty(strValue) && strValue.Trim() != "[VSS]")
                    {
                        // The recursive call shares ps, Rs and dtSendAsUsers, so its rows and
                        // commands build on this call's state.
                        CollectDistributionGroupPermissions(ps, Rs, strValue, dtGroup, ref dtSendAsUsers, grdTable);
                    }
                }
                catch (Exception ex)
                {
                    // Failures for a whole group are logged under "GetRecipientPermission - I",
                    // and the loop continues with the next group.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetRecipientPermission - I", ex.Message);
                }
            }
        }

        /// <summary>
        /// Lists every mailbox through Get-Mailbox, stamps each row with sesIDMail, one shared
        /// timestamp and the current Windows account, adds the rows to grdTable in place and writes
        /// the table to Cache_Analytics_Mailbox. conType is accepted but not read here.
        /// </summary>
        public void GenerateAnayticsMailbox(int sesIDMail, object Connection, short conType, ref DataTable grdTable)
        {
            try
            {
                // The timestamp is taken once before the loop, so every row of this snapshot
                // carries the same Current Date.
                object OpenDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                PowerShell ps = PowerShell.Create();
                // This method opens its own PowerShell object and runspace, separate from the
                // caller's, and disposes them in the finally below.
                Runspace Rs = GetServiceRunspace();
                try
                {
                    PSCommand Cmd = new PSCommand();
                    Cmd.AddCommand("Get-Mailbox");
                    Cmd.AddParameter("ResultSize", "Unlimited");
                    ps.Commands = Cmd;
                    ps.Runspace = Rs;
                    System.Collections.ObjectModel.Collection<PSObject> PSOutput = ps.Invoke();
                    // Columns are added only when the table has none, so a table that already has
                    // a schema from an earlier fill keeps it. This order fixes the indexes used
                    // elsewhere: 0 Display Name, 1 E-mail Address, 3 Alias, 4 Identity and 5
                    // ObjectType.
                    if (grdTable.Columns.Count == 0)
                    {
                        //Create Columns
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
                    foreach (PSObject psobj in PSOutput)
                    {
                        // Mailboxes whose display name contains "Discovery Search Mailbox" are
                        // left out of the cache.
                        if (!psobj.Properties["DisplayName"].Value.ToString().Contains("Discovery Search Mailbox"))
                        {
                            DataRow row = grdTable.NewRow();
                            #region Add Details to datarow
                            row["Display Name"] = psobj.Properties["DisplayName"].Value.ToString();
                            row["E-mail Address"] = psobj.Properties["primarysmtpaddress"].Value.ToString();
                            row["Distinguished Name"] = psobj.Properties["DistinguishedName"].Value.ToString();
                            row["Alias"] = psobj.Properties["Alias"].Value.ToString();
                            row["Identity"] = psobj.Properties["Identity"].Value.ToString();
                            // ObjectType holds RecipientTypeDetails. The "UserMailbox" and
                            // "SharedMailbox" checks on column 5 elsewhere test this value.
                            row["ObjectType"] = psobj.Properties["RecipientTypeDetails"].Value.ToString();
                            row["Recipient Type"] = psobj.Properties["RecipientType"].Value.ToString();
                            row["Session Index"] = sesIDMail;
                            row["Current Date"] = OpenDate;
                            row["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                            #endregion
                            grdTable.Rows.Add(row);
                            grdTable.AcceptChanges();
                        }
                    }
                    // The whole table is written, and the caller only passes a table that had no
                    // rows.
                    WriteToDatabase(Connection, grdTable, "Cache_Analytics_Mailbox");
                }
                catch (Exception ex)
                {
                    // If Invoke or any row fails, the rest of the loop and the write are skipped.
                    // Rows added before the failure stay in the caller's grdTable but are not
                    // stored.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GenerateData()", ex.Message);
                }
                finally
                {
                    try
                    {
                        //Close Powershell Objects
                        if (Rs != null)
                        {
                            Rs.Close();
                            Rs.Dispose();
                            Rs = null;
                        }
                        ps.Dispose();
                        ps = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GenerateData()", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GenerateData()", ex.Message);
            }
        }

        /// <summary>
        /// Adds one row to dt for each non-inherited, non-SELF full-access style entry that
        /// Get-MailboxPermission returns for SplitName. The User Name and Identity values come from
        /// the analytics cache.
        /// </summary>
        private void CollectSharedMailboxPermissions(PowerShell ps, Runspace Rs, string SplitName, ref DataTable dt, DataTable analytics)
        {
            PSCommand Cmd = new PSCommand();
            Cmd.AddCommand("Get-MailboxPermission");
            Cmd.AddParameter("Identity", SplitName);
            ps.Commands = Cmd;
            ps.Runspace = Rs;
            // Invoke runs before the try, so a cmdlet error is not caught here and propagates to
            // GenerateSendAsUsers' outer catch.
            System.Collections.ObjectModel.Collection<PSObject> PSOutput = ps.Invoke();
            try
            {
                foreach (PSObject psobj in PSOutput)
                {
                    try
                    {
                        if (!psobj.Properties["Trustee"].Value.ToString().Contains("NT AUTHORITY\\SELF") && psobj.Properties["IsInherited"].Value.ToString().ToLower() == "false")
                        {
                            // The row is chosen only by its sixth column being "SharedMailbox",
                            // not by the permission entry. With no such row, rowPermit is null,
                            // and the entry is logged and skipped by the inner catch.
                            DataRow rowPermit = analytics.AsEnumerable().Where(x => x[5].ToString() == "SharedMailbox").FirstOrDefault();
                            DataRow row = dt.NewRow();
                            #region Add Details to datarow
                            row["User Name"] = rowPermit[0];
                            // The mail address comes from the permission entry's User property,
                            // and the group name from its Identity.
                            row["Mail Address"] = psobj.Properties["User"].Value;
                            row["Identity"] = rowPermit[3];
                            row["Group Name"] = psobj.Properties["Identity"].Value;
                            row["Relation"] = "Direct";
                            row["Notation"] = "Shared";
                            #endregion
                            dt.Rows.Add(row);
                            dt.AcceptChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetSharedPermission()", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetSharedPermission - I", ex.Message);
            }
        }

        /// <summary>
        /// Holds the group names already queued in the current distribution-group walk, compared
        /// without regard to case. GenerateSendAsUsers replaces it at the start of each
        /// "Distributed" run.
        /// </summary>
        private HashSet<string> visitedSendOnGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Trims name and compares it, ignoring case, with columns 0, 1, 3 and 4 (display name,
        /// address, alias and identity in the built layout). Distinguished Name in column 2 is not
        /// compared. For example, " alias1 " matches a row whose Alias is "ALIAS1".
        /// </summary>
        private static bool MatchesMailboxRow(DataRow x, string name)
        {
            name = name.Trim();
            return string.Equals(x[0].ToString(), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x[1].ToString(), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x[3].ToString(), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x[4].ToString(), name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Collecting Distribution Group

        /// <summary>
        /// Returns a map from mail address to display name. It never throws, because any failure is
        /// logged and the map as it stands at that point is returned.
        /// </summary>
        private Dictionary<string, string> BuildUserMap()
        {
            Dictionary<string, string> usersDetails = new Dictionary<string, string>();
            try
            {
                string srctype = PgConversationInitial.strUserSelection.Split('%')[0].Trim();
                string srclabel = PgConversationInitial.strUserSelection.Split('%')[1].Trim();
                // For a Mailbox or Shared source, the map gets a single entry keyed by the second
                // "[VSS]" segment, with srclabel as its value. For example, "Mailbox[VSS]box1 %
                // Label" gives {"box1": "Label"}. With no "[VSS]", strarray[1] throws and an empty
                // map is returned.
                string[] strarray = srctype.Split(new string[] { "[VSS]" }, StringSplitOptions.None);
                if (strarray[0] == "Mailbox" || strarray[0] == "Shared")
                {
                    usersDetails.Add(strarray[1], srclabel);
                }
                else
                {
                    short conType = 0;
                    DataTable dtGroup = new DataTable();
                    DataTable dtSendAsUsers = new DataTable();
                    object Connection = GetDatabaseSettings(ref conType);
                    if (conType == 0)
                    {
                        // OleDb binds parameters by position through "?", so the name given to
                        // AddWithValue is not used for matching; only the order counts.
                        using (OleDbCommand Command = new OleDbCommand("select [Display Name], [E-mail Address] from Cache_GroupUsers where [Session Index] IN (select MAX([Session Index]) from Cache_GroupUsers) and [ObjectType] = ?", (Connection as OleDbConnection)))
                        {
                            Command.Parameters.AddWithValue("@ObjectType", srclabel);
                            using (OleDbDataAdapter Adapter = new OleDbDataAdapter(Command))
                            {
                                Adapter.Fill(dtGroup);
                            }
                        }
                        // Cache_SendAsUsers is read with no session filter, so it returns rows
                        // from every earlier write, including both writes of each
                        // GenerateSendAsUsers run.
                        using (OleDbCommand Command = new OleDbCommand("select * from Cache_SendAsUsers", (Connection as OleDbConnection)))
                        {
                            using (OleDbDataAdapter Adapter = new OleDbDataAdapter(Command))
                            {
                                Adapter.Fill(dtSendAsUsers);
                            }
                        }

                    }
                    else if (conType == 1)
                    {
                        using (SqlCommand Command = new SqlCommand("select [Display Name], [E-mail Address] from Cache_GroupUsers where [Session Index] IN (select MAX([Session Index]) from Cache_GroupUsers) and [ObjectType] = @ObjectType", (Connection as SqlConnection)))
                        {
                            Command.Parameters.AddWithValue("@ObjectType", srclabel);
                            using (SqlDataAdapter Adapter = new SqlDataAdapter(Command))
                            {
                                Adapter.Fill(dtGroup);
                            }
                        }
                        using (SqlCommand Command = new SqlCommand("select * from Cache_SendAsUsers", (Connection as SqlConnection)))
                        {
                            using (SqlDataAdapter Adapter = new SqlDataAdapter(Command))
                            {
                                Adapter.Fill(dtSendAsUsers);
                            }
                        }

                    }
                    else if (conType == 2)
                    {
                        using (SQLiteCommand Command = new SQLiteCommand("select [Display Name], [E-mail Address] from Cache_GroupUsers where [Session Index] IN (select MAX([Session Index]) from Cache_GroupUsers) and [ObjectType] = @ObjectType", (Connection as SQLiteConnection)))
                        {
                            Command.Parameters.AddWithValue("@ObjectType", srclabel);
                            using (SQLiteDataAdapter Adapter = new SQLiteDataAdapter(Command))
                            {
                                Adapter.Fill(dtGroup);
                            }
                        }
                        using (SQLiteCommand Command = new SQLiteCommand("select * from Cache_SendAsUsers", (Connection as SQLiteConnection)))
                        {
                            using (SQLiteDataAdapter Adapter = new SQLiteDataAdapter(Command))
                            {
                                Adapter.Fill(dtSendAsUsers);
                            }
                        }
                    }
                    // Column 1 (E-mail Address) becomes the key and column 0 the value. A
                    // duplicate or null address throws before the assignment, so the empty map
                    // created above is returned.
                    usersDetails = dtGroup.AsEnumerable().ToDictionary(r => r.Field<string>(1), r => r.Field<string>(0));
                    foreach (DataRow row in dtSendAsUsers.Rows)
                    {
                        // Add throws on an address that is already a key, for example a group
                        // member who also has send rights. The catch then returns the map filled
                        // up to that row.
                        usersDetails.Add(row["Mail Address"].ToString(), row["User Name"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUserProcess", ex.Message);
            }
            return usersDetails;
        }

        /// <summary>
        /// Builds the address map, turns it into a table with SaveIntoTreeview together with
        /// records and recipient, and then exports that table locally, by email, both or neither,
        /// depending on the two independent flags. Errors are logged under "LoadConversation".
        /// </summary>
        private void ExportUserReport(string sourceType, string sourceLabel, List<AllRecordAccord> records, string recipient, XmlDetails settings)
        {
            try
            {
                Dictionary<string, string> strParent = BuildUserMap();
                // BuildUserMap always returns a dictionary, possibly empty or partly filled, so
                // this call still runs after a failed lookup.
                DataTable dt = SaveIntoTreeview(strParent, records, recipient);
                if (settings.ExportChecked)
                {
                    ExportToLocal(settings, dt, settings.ReportHeader, "User Report");
                }
                if (settings.EmailChecked)
                {
                    ExportByEmail(settings, dt, settings.ReportHeader, "User Report");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "LoadConversation", ex.Message);
            }
        }
        #endregion
    }
}
