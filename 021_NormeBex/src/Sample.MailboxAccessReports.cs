/*
 * Builds mailbox permission reports from PowerShell results and stores them in one of three
 * database kinds. Each of the two methods fills the shared reportTable field with one row per
 * explicit, non-inherited grant on a single mailbox. Each method first runs request code 3 and
 * then request code 20 through ConnecttoServerPS, and resolves every grantee against a user
 * dictionary and then a group dictionary. The non-owner report handles only mailboxes not flagged
 * as shared and also adds send-on-behalf delegates. The shared report handles only shared
 * mailboxes. In both methods the finally block writes whatever rows were collected, then clears
 * the field and sets it to null, so the field holds rows only while a call is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Pelvera.Office.Application.FileSystemDataConnector;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Exchange.ExchangeOnline;
using Pelvera.Office.Application.Exchange.ExchangeOnline.Exceptions;
using Pelvera.Office.Application.Exchange.ExchangeOnline.EntityTypes;
using Pelvera.Office.Application.SharepointOnline.SharepointOnline;
using System.Net.Http;



namespace NormeBex 
{
    public partial class Sample
    {
        /// <summary>
        /// Reports who, other than the owner, has rights on one non-shared mailbox given as Member.
        /// The two dictionaries are keyed by the address a grant names, and element 0 of each value
        /// is taken as the display name. Rows come from three sources in turn: code 3 results read
        /// through the User property, code 20 results read through the Trustee property, and the
        /// GrantSendOnBehalfTo list on Member.
        /// </summary>
        public void NonOwnerMailboxAccessReport(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection,
            OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy, PSObject Member, Dictionary<string, string[]> lstUserMailboxPropertiesDetails, Dictionary<string, string[]> lstGroupProperties)
        {

            // Collection and storage are split into try and finally, so a failure part way through
            // still stores the rows added before it.
            try
            {
                // The table is rebuilt on every call, and the column names must match the
                // destination table. reportTable is a shared field, so calls on the same instance
                // must not overlap.
                reportTable = new DataTable();
                // Columns added by name alone get the default DataType of string, so every cell,
                // including CurrentDate, goes into a string column.
                reportTable.Columns.Add("Mailbox Name");
                reportTable.Columns.Add("Mailbox E-mail Address");
                reportTable.Columns.Add("Identity");
                reportTable.Columns.Add("User or Group Name");
                reportTable.Columns.Add("Account Type");
                reportTable.Columns.Add("User or Group E-mail Address");
                reportTable.Columns.Add("Access Rights");
                // custom columns for extra details
                reportTable.Columns.Add("SessionIndex");
                // SessionIndex and CurrentDate hold the same value on every row of one call and
                // mark which run produced the rows.
                reportTable.Columns.Add("CurrentDate");

                DataRow newRow;
                // currentDate stays null if ConvertValueToDbType throws, because the empty catch
                // swallows the error. Rows are still added in that case, with a null CurrentDate.
                object currentDate = null;
                try
                {
                    // The clock is formatted with InvariantCulture as month/day/year and 24-hour
                    // time, so the text passed for conversion does not depend on the machine's
                    // regional settings.
                    currentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                // Fills from GrantSendOnBehalfTo further down and is replaced there by a fresh
                // list before use.
                List<string> DeputyUsers = new List<string>();

                // The display name is read once and used only to drop grants that resolve to the
                // mailbox's own name. If DisplayName is missing or null, this line throws, nothing
                // is collected, and the finally block stores an empty table.
                string mailboxDisplayName = Member.Properties["DisplayName"].Value.ToString();

                // IsShared is compared as text. Any value other than "False" in any letter case,
                // including "True", skips all collection and leaves the table empty for the write
                // in finally.
                if (string.Equals(Member.Properties["IsShared"].Value.ToString(), "False", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Member.ToString() is passed as the mailbox identity for request code 3.
                    // UserName, Password, runspace and dicProxy are passed on unchanged.
                    Collection<PSObject> OwnerPerms = ConnecttoServerPS(UserName, Password, 3, Member.ToString(), string.Empty, runspace, dicProxy, true);

                    // A null result and an empty result are both treated as "no grants", and the
                    // code moves on to request code 20.
                    if (OwnerPerms != null)
                    {
                        if (OwnerPerms.Count > 0)
                        {
                            foreach (PSObject permission in OwnerPerms)
                            {
                                // Both properties are turned into strings with ToString. A grant
                                // whose IsInherited or User property is null throws here, which
                                // ends collection for the whole mailbox.
                                string isInherited = permission.Properties["IsInherited"].Value.ToString();
                                string user = permission.Properties["User"].Value.ToString();
                                // Keeps only grants set directly on this mailbox, and drops the NT
                                // AUTHORITY\SELF entry. The name comparison ignores letter case.
                                if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", user, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string permuser = ""; // user name
                                    string accountType = "USER"; // user or group

                                    //Get UserDetails Or GroupDetails with the Help Of Emailfrom the Dictonary
                                    // Efficient lookups

                                    if (lstUserMailboxPropertiesDetails.Count > 0)
                                    {
                                        // The lookup is a linear scan over every dictionary entry
                                        // with a case-insensitive key match, not a hashed lookup.
                                        // Because of this, a key that differs from the User text
                                        // only in case still matches.
                                        var userFound = lstUserMailboxPropertiesDetails
                                            .Cast<KeyValuePair<string, string[]>>()
                                            .Where(pair => string.Equals(pair.Key, user, StringComparison.InvariantCultureIgnoreCase));

                                        // If several keys match when case is ignored, the foreach
                                        // keeps the last one, so its element 0 becomes the name.
                                        if (userFound.ToList().Count > 0)
                                        {
                                            foreach (KeyValuePair<string, string[]> item in userFound)
                                            {
                                                permuser = item.Value[0];
                                            }
                                        }
                                    }
                                    var useremail = string.Empty;
                                    // A grantee not found among users is labelled GROUP before the
                                    // group lookup runs. The label matters only if the group
                                    // lookup then finds a name.
                                    if (string.IsNullOrEmpty(permuser))
                                    {
                                        accountType = "GROUP";

                                        if (lstGroupProperties.Count > 0)
                                        {
                                            var groupFound = lstGroupProperties
                                                .Cast<KeyValuePair<string, string[]>>()
                                                .Where(pair => string.Equals(pair.Key, user, StringComparison.InvariantCultureIgnoreCase));

                                            if (groupFound.ToList().Count > 0)
                                            {
                                                foreach (KeyValuePair<string, string[]> item in groupFound)
                                                {
                                                    permuser = item.Value[0];
                                                    // For groups, the address column takes the matched
                                                    // dictionary key rather than the raw User text, so
                                                    // its letter case follows the dictionary.
                                                    useremail = item.Key;
                                                }
                                            }
                                        }

                                    }

                                    // A grantee found in neither dictionary leaves permuser empty
                                    // and produces no row. For example, a User value missing from
                                    // both dictionaries is silently left out of the report.
                                    if (!string.IsNullOrEmpty(permuser))
                                    {
                                        // Compares the mailbox display name with the resolved
                                        // name, ignoring case. Any grantee whose resolved name
                                        // equals the mailbox's own name is left out.
                                        if (!string.Equals(mailboxDisplayName, permuser, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            newRow = reportTable.NewRow();
                                            // DisplayName is stored as its raw property value,
                                            // while the other Member fields are stored through
                                            // ToString.
                                            newRow["Mailbox Name"] = Member.Properties["DisplayName"].Value;
                                            newRow["Mailbox E-mail Address"] = Member.Properties["UserPrincipalName"].Value.ToString();
                                            newRow["Identity"] = permission.Properties["Identity"].Value.ToString();
                                            newRow["User or Group Name"] = permuser;
                                            newRow["Account Type"] = accountType;
                                            // Users get the User text exactly as the permission
                                            // result gave it. Groups get the dictionary key found
                                            // above.
                                            if (accountType.ToLower() == "user")
                                            {
                                                newRow["User or Group E-mail Address"] = permission.Properties["User"].Value.ToString();
                                            }
                                            else
                                            {
                                                newRow["User or Group E-mail Address"] = useremail;
                                            }
                                            newRow["Access Rights"] = permission.Properties["AccessRights"].Value.ToString();
                                            // sessionIndex is read from the instance field at the
                                            // moment each row is built.
                                            newRow["SessionIndex"] = sessionIndex;
                                            newRow["CurrentDate"] = currentDate;
                                            reportTable.Rows.Add(newRow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Request code 20 goes through the same filter, lookup and row steps, but
                    // reads the grantee from Trustee instead of User. A grantee returned by both
                    // requests gets one row from each.
                    Collection<PSObject> UserPerms = ConnecttoServerPS(UserName, Password, 20, Member.ToString(), string.Empty, runspace, dicProxy, true);
                    if (UserPerms != null)
                    {
                        if (UserPerms.Count > 0)
                        {
                            foreach (PSObject permission in UserPerms)
                            {
                                string isInherited = permission.Properties["IsInherited"].Value.ToString();
                                // A null Trustee or IsInherited throws here and stops collection
                                // for this mailbox. Rows already added are kept and written in
                                // finally.
                                string trustee = permission.Properties["Trustee"].Value.ToString();
                                if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", trustee, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string permuser = string.Empty; // user name
                                    string accountType = "USER";

                                    //Get UserDetails Or GroupDetails with the Help Of Emailfrom the Dictonary
                                    // Efficient lookups

                                    if (lstUserMailboxPropertiesDetails.Count > 0)
                                    {
                                        var userFound = lstUserMailboxPropertiesDetails
                                            .Cast<KeyValuePair<string, string[]>>()
                                            .Where(pair => string.Equals(pair.Key, trustee, StringComparison.InvariantCultureIgnoreCase));

                                        if (userFound.ToList().Count > 0)
                                        {
                                            foreach (KeyValuePair<string, string[]> item in userFound)
                                            {
                                                // As in the first pass, the last key that matches
                                                // when case is ignored supplies the name.
                                                permuser = item.Value[0];
                                            }
                                        }
                                    }
                                    var useremail = string.Empty;
                                    if (string.IsNullOrEmpty(permuser))
                                    {
                                        // An unmatched trustee is provisionally labelled GROUP and
                                        // gets a row only if the group dictionary resolves it.
                                        accountType = "GROUP";

                                        if (lstGroupProperties.Count > 0)
                                        {
                                            var groupFound = lstGroupProperties
                                                .Cast<KeyValuePair<string, string[]>>()
                                                .Where(pair => string.Equals(pair.Key, trustee, StringComparison.InvariantCultureIgnoreCase));


                                            if (groupFound.ToList().Count > 0)
                                            {
                                                foreach (KeyValuePair<string, string[]> item in groupFound)
                                                {
                                                    permuser = item.Value[0];
                                                    // The group's address is taken from the dictionary
                                                    // key, not from the Trustee text.
                                                    useremail = item.Key;
                                                }
                                            }
                                        }
                                    }


                                    if (!string.IsNullOrEmpty(permuser))
                                    {
                                        // The same self-name filter as in the first pass applies
                                        // here.
                                        if (!string.Equals(mailboxDisplayName, permuser, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            newRow = reportTable.NewRow();
                                            newRow["Mailbox Name"] = Member.Properties["DisplayName"].Value;
                                            newRow["Mailbox E-mail Address"] = Member.Properties["UserPrincipalName"].Value.ToString();
                                            newRow["Identity"] = permission.Properties["Identity"].Value.ToString();
                                            newRow["User or Group Name"] = permuser;
                                            newRow["Account Type"] = accountType;
                                            if (accountType.ToLower() == "user")
                                            {
                                                // A user's address column is the Trustee text as
                                                // returned. A group's address column is the
                                                // dictionary key.
                                                newRow["User or Group E-mail Address"] = permission.Properties["Trustee"].Value.ToString();
                                            }
                                            else
                                            {
                                                newRow["User or Group E-mail Address"] = useremail;
                                            }
                                            newRow["Access Rights"] = permission.Properties["AccessRights"].Value.ToString();
                                            newRow["SessionIndex"] = sessionIndex;
                                            newRow["CurrentDate"] = currentDate;
                                            reportTable.Rows.Add(newRow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
    

                    // GrantSendOnBehalfTo must be a PSObject here. If it is null, or is not a
                    // PSObject, sendOnBehalfTo is null and reading its BaseObject on the next line throws,
                    // which loses only the send-on-behalf rows because the rows collected above
                    // are still written. A non-enumerable base object yields no delegates.
                    PSObject sendOnBehalfTo = Member.Properties["GrantSendOnBehalfTo"].Value as PSObject;
                    // Replacing the list here means only the delegates of this Member are
                    // processed.
                    DeputyUsers = new List<string>();

                    var baseObj = sendOnBehalfTo.BaseObject;

                    if (baseObj is IEnumerable)
                    {
                        IEnumerator enumerator = ((IEnumerable)baseObj).GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            // Each delegate is turned into its string form, and that string is the
                            // key looked up in the dictionaries below.
                            DeputyUsers.Add(enumerator.Current.ToString());
                        }
                    }

                    // Efficient lookups for users and groups
                    if (DeputyUsers.Count > 0)
                    {
                        foreach (string person in DeputyUsers)
                        {
                            // The anonymous object holds the current delegate for the lookup
                            // lambdas below.
                            var rec = new { Permuser = person };
                            string permuser = string.Empty;
                            string permuserdispname = string.Empty;
                            string accountType = "USER";

                            //Get UserDetails Or GroupDetails with the Help Of Emailfrom the Dictonary

                            if (lstUserMailboxPropertiesDetails.Count > 0)
                            {
                                // For delegates, the matched key is kept in permuserdispname, and
                                // that key fills the address column whether the delegate is a user
                                // or a group.
                                var userFound = lstUserMailboxPropertiesDetails.Cast<KeyValuePair<string, string[]>>().Where(pair => string.Equals(pair.Key, rec.Permuser, StringComparison.InvariantCultureIgnoreCase));

                                if (userFound.ToList().Count > 0)
                                {
                                    foreach (KeyValuePair<string, string[]> item in userFound)
                                    {
                                        permuser = item.Value[0];
                                        permuserdispname = item.Key;
                                    }
                                }
                            }
                            // A delegate not found among users is labelled GROUP and looked up in
                            // the group dictionary. If neither dictionary matches, the delegate is
                            // dropped.
                            if (string.IsNullOrEmpty(permuser))
                            {
                                accountType = "GROUP";

                                if (lstGroupProperties.Count > 0)
                                {
                                    var groupFound = lstGroupProperties.Cast<KeyValuePair<string, string[]>>().Where(pair => string.Equals(pair.Key, rec.Permuser, StringComparison.InvariantCultureIgnoreCase));

                                    if (groupFound.ToList().Count > 0)
                                    {
                                        foreach (KeyValuePair<string, string[]> item in groupFound)
                                        {
                                            permuser = item.Value[0];
                                            permuserdispname = item.Key;
                                        }
                                    }
                                }

                            }

                            if (!string.IsNullOrEmpty(permuser))
                            {
                                // Delegates whose resolved name equals the mailbox's own display
                                // name are left out, just as in the two permission passes.
                                if (!string.Equals(mailboxDisplayName, permuser, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    newRow = reportTable.NewRow();
                                    newRow["Mailbox Name"] = Member.Properties["DisplayName"].Value;
                                    newRow["Mailbox E-mail Address"] = Member.Properties["UserPrincipalName"].Value.ToString();
                                    // Delegate rows have no permission object of their own, so
                                    // Identity is taken from the mailbox itself.
                                    newRow["Identity"] = Member.Properties["Identity"].Value.ToString();
                                    newRow["User or Group Name"] = permuser;
                                    newRow["Account Type"] = accountType;
                                    // Both branches write the matched dictionary key, so the
                                    // address column is filled the same way for users and groups.
                                    if (accountType.ToLower() == "user")
                                    {
                                        newRow["User or Group E-mail Address"] = permuserdispname;
                                    }
                                    else
                                    {
                                        newRow["User or Group E-mail Address"] = permuserdispname;
                                    }
                                    // Delegate rows share the Access Rights column with the
                                    // permission rows and are told apart by the fixed text
                                    // SendOnBehalf.
                                    newRow["Access Rights"] = "SendOnBehalf";
                                    newRow["SessionIndex"] = sessionIndex;
                                    newRow["CurrentDate"] = currentDate;
                                    reportTable.Rows.Add(newRow);
                                }
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Only the exception message is logged. The finally block still stores whatever
                // rows were collected before the failure.
                ActiveErrorLogWriter.WriteToLog("Sample", "NonOwnerMailboxAccessReport", e.Message);
            }
            finally
            {
                try
                {
                    // DBType 1 is SQL Server bulk copy, 0 is OLE DB, and any other value is
                    // SQLite. Only the bulk copy is skipped when there are no rows. The other two
                    // are given no table, so they presumably read the reportTable field, which
                    // means it must still be set at this point.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            // Only the bulk-copy path receives the table directly. TableName and
                            // Connection are passed in by the caller.
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                        InsertIntoSqlite(sqliteConn, TableName);
                }
                catch (Exception SqlException)
                {
                    /*Error logging here*/
                    ActiveErrorLogWriter.WriteToLog("Sample", "NonOwnerMailboxAccessReport", "SqlCopy-Method " + SqlException.Message);
                }
                // The table is cleared and the field set to null after every call, so a later call
                // never sees rows left over from an earlier one. Anything that reads reportTable
                // after a call finds null. An error here is swallowed.
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Reports the explicit grants on one shared mailbox given as MailboxName. It runs the same
        /// two requests and the same user-then-group resolution as the non-owner report, but has no
        /// self-name filter and no send-on-behalf pass. Each grantee resolved through
        /// lstUserDetails or lstGroupDetails becomes a row.
        /// </summary>
        public void SharedMailboxAccessReport(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection,
            OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy, PSObject MailboxName, Dictionary<string, string[]> lstUserDetails, Dictionary<string, string[]> lstGroupDetails)
        {
            try
            {
                // Rebuilt on every call with the same nine columns as the non-owner report, so
                // both reports can target tables of one shape. This call also uses the shared
                // reportTable field.
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name");
                reportTable.Columns.Add("Mailbox E-mail Address");
                reportTable.Columns.Add("Identity");
                reportTable.Columns.Add("User or Group Name");
                reportTable.Columns.Add("Account Type");
                reportTable.Columns.Add("User or Group E-mail Address");
                reportTable.Columns.Add("Access Rights");
                // custom columns for extra details
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow newRow;
                object currentDate = null;
                // A failed conversion leaves currentDate null and the rows are still added.
                try
                {
                    currentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                // The mirror of the non-owner check: only an IsShared value of "True", in any
                // letter case, leads to collection. Any other value leaves the table empty.
                if ((string.Equals(MailboxName.Properties["IsShared"].Value.ToString(), "True", StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Request code 3, with MailboxName.ToString() as the identity. A null or empty
                    // result skips straight to request code 20.
                    Collection<PSObject> NonOwnerPermissions = ConnecttoServerPS(UserName, Password, 3, MailboxName.ToString(), string.Empty, runspace, dicProxy, true);
                    if (NonOwnerPermissions != null)
                    {
                        if (NonOwnerPermissions.Count > 0)
                        {
                            foreach (PSObject permission in NonOwnerPermissions)
                            {
                                string isInherited = permission.Properties["IsInherited"].Value.ToString();
                                // A null User or IsInherited property throws here and ends
                                // collection for this mailbox. Rows already added are still
                                // written.
                                string user = permission.Properties["User"].Value.ToString();
                                if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", user, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string permuser = ""; // user name
                                    string accountType = "USER";

                                    //Get UserDetails Or GroupDetails with the Help Of Emailfrom the Dictonary
                                    // Efficient lookups

                                    if (lstUserDetails.Count > 0)
                                    {
                                        var userFound = lstUserDetails
                                            .Cast<KeyValuePair<string, string[]>>()
                                            .Where(pair => string.Equals(pair.Key, user, StringComparison.InvariantCultureIgnoreCase));

                                        // The scan ignores letter case. When several keys match,
                                        // the last one supplies the name.
                                        if (userFound.ToList().Count > 0)
                                        {
                                            foreach (KeyValuePair<string, string[]> item in userFound)
                                            {
                                                permuser = item.Value[0];
                                            }
                                        }
                                    }
                                    var useremail = string.Empty;
                                    // No user match means the grantee is treated as a group, and
                                    // the group's address becomes the dictionary key.
                                    if (string.IsNullOrEmpty(permuser))
                                    {
                                        accountType = "GROUP";

                                        if (lstGroupDetails.Count > 0)
                                        {
                                            var groupFound = lstGroupDetails
                                                .Cast<KeyValuePair<string, string[]>>()
                                                .Where(pair => string.Equals(pair.Key, user, StringComparison.InvariantCultureIgnoreCase));

                                            if (groupFound.ToList().Count > 0)
                                            {
                                                foreach (KeyValuePair<string, string[]> item in groupFound)
                                                {
                                                    permuser = item.Value[0];
                                                    useremail = item.Key;
                                                }
                                            }
                                        }

                                    }

                                    // Unlike the non-owner report, there is no comparison with the
                                    // mailbox's own display name here, so a grantee whose name
                                    // equals the mailbox name still gets a row.
                                    if (!string.IsNullOrEmpty(permuser))
                                    {

                                        newRow = reportTable.NewRow();
                                        newRow["Mailbox Name"] = MailboxName.Properties["DisplayName"].Value;
                                        newRow["Mailbox E-mail Address"] = MailboxName.Properties["UserPrincipalName"].Value.ToString();
                                        newRow["Identity"] = permission.Properties["Identity"].Value.ToString();
                                        newRow["User or Group Name"] = permuser;
                                        newRow["Account Type"] = accountType;
                                        if (accountType.ToLower() == "user")
                                        {
                                            newRow["User or Group E-mail Address"] = permission.Properties["User"].Value.ToString();
                                        }
                                        else
                                        {
                                            newRow["User or Group E-mail Address"] = useremail;
                                        }
                                        newRow["Access Rights"] = permission.Properties["AccessRights"].Value.ToString();
                                        newRow["SessionIndex"] = sessionIndex;
                                        newRow["CurrentDate"] = currentDate;
                                        reportTable.Rows.Add(newRow);
                                    }
                                }
                            }
                        }
                    }
                    // The second pass reads Trustee instead of User, and otherwise follows the
                    // same filter, lookup and row steps as the first pass.
                    Collection<PSObject> NonOwnerPermissionDetails = ConnecttoServerPS(UserName, Password, 20, MailboxName.ToString(), string.Empty, runspace, dicProxy, true);
                    if (NonOwnerPermissionDetails != null)
                    {
                        if (NonOwnerPermissionDetails.Count > 0)
                        {
                            foreach (PSObject permission in NonOwnerPermissionDetails)
                            {
                                string isInherited = permission.Properties["IsInherited"].Value.ToString();
                                string trustee = permission.Properties["Trustee"].Value.ToString();
                                if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", trustee, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string permuser = string.Empty; // user name
                                    string accountType = "USER";

                                    //Get UserDetails Or GroupDetails with the Help Of Emailfrom the Dictonary
                                    // Efficient lookups

                                    if (lstUserDetails.Count > 0)
                                    {
                                        var userFound = lstUserDetails
                                            .Cast<KeyValuePair<string, string[]>>()
                                            .Where(pair => string.Equals(pair.Key, trustee, StringComparison.InvariantCultureIgnoreCase));

                                        if (userFound.ToList().Count > 0)
                                        {
                                            foreach (KeyValuePair<string, string[]> item in userFound)
                                            {
                                                permuser = item.Value[0];
                                            }
                                        }
                                    }
                                    var useremail = string.Empty;
                                    // A trustee found in neither dictionary produces no row.
                                    if (string.IsNullOrEmpty(permuser))
                                    {
                                        accountType = "GROUP";

                                        if (lstGroupDetails.Count > 0)
                                        {
                                            var groupFound = lstGroupDetails
                                                .Cast<KeyValuePair<string, string[]>>()
                                                .Where(pair => string.Equals(pair.Key, trustee, StringComparison.InvariantCultureIgnoreCase));

                                            if (groupFound.ToList().Count > 0)
                                            {
                                                foreach (KeyValuePair<string, string[]> item in groupFound)
                                                {
                                                    permuser = item.Value[0];
                                                    useremail = item.Key;
                                                }
                                            }
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(permuser))
                                    {
                                        newRow = reportTable.NewRow();
                                        newRow["Mailbox Name"] = MailboxName.Properties["DisplayName"].Value;
                                        newRow["Mailbox E-mail Address"] = MailboxName.Properties["UserPrincipalName"].Value.ToString();
                                        newRow["Identity"] = permission.Properties["Identity"].Value.ToString();
                                        newRow["User or Group Name"] = permuser;
                                        newRow["Account Type"] = accountType;
                                        if (accountType.ToLower() == "user")
                                        {
                                            // A user's address column keeps the Trustee text as
                                            // returned. A group's address column uses the
                                            // dictionary key.
                                            newRow["User or Group E-mail Address"] = permission.Properties["Trustee"].Value.ToString();
                                        }
                                        else
                                        {
                                            newRow["User or Group E-mail Address"] = useremail;
                                        }
                                        newRow["Access Rights"] = permission.Properties["AccessRights"].Value.ToString();
                                        newRow["SessionIndex"] = sessionIndex;
                                        newRow["CurrentDate"] = currentDate;
                                        reportTable.Rows.Add(newRow);
                                    }
                                }
                            }
                        }
                    }
                   
                }

            }
            catch (Exception e)
            {
                // Only the message is logged. The collected rows are still written in finally.
                ActiveErrorLogWriter.WriteToLog("Sample", "SharedMailboxAccessReport", e.Message);
            }
            finally
            {
                try
                {
                    // DBType 1 bulk-copies to SQL Server only when rows exist, 0 writes through
                    // OLE DB, and anything else writes to SQLite. Those last two depend on the
                    // reportTable field still holding this call's rows.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            // The table is passed to the bulk copy explicitly. The OLE DB and
                            // SQLite paths receive only the connection and the table name.
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                        InsertIntoSqlite(sqliteConn, TableName);
                }
                catch (Exception SqlException)
                {
                    /*Error logging here*/
                    ActiveErrorLogWriter.WriteToLog("Sample", "SharedMailboxAccessReport", "SqlCopy-Method " + SqlException.Message);
                }
                try
                {
                    // Clearing and setting the field to null ends the rows' life with this call.
                    // Errors here are ignored, so a failed cleanup never hides a successful write.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {

                }
            }
        }
    }

}
