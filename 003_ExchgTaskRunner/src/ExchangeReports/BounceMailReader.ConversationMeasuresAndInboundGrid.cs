/*
 * Builds and reads data for Exchange conversation reports. It filters sender records by name,
 * counts and ranks duration and reply-interval strings, and walks a mailbox folder tree through
 * EWS. For each new conversation it writes one row into a caller-owned DataTable. It also loads
 * stored inbound distribution rows for a session from whichever database type is configured, then
 * passes them to the exports. The conversation harvest shares its id list and table with the
 * caller by ref, so repeated calls add to the same set and skip conversations already seen. Each
 * failure is logged under this.logSource and does not propagate.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Pelvera.Office.Application.Logging;
using IxneVio;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// Checks whether the record list holds a first-name match and a last-name match, then
        /// combines the two flags under the rule chosen by ConversationSettings.howMany.
        /// </summary>
        private bool MatchesContact(string firstName, string lastName, System.DateTime fromDate, System.DateTime toDate, List<AllRecordAccord> records)
        {
            // The filter instance carries both names, so its two methods can serve as plain LINQ
            // predicates in the queries below.
            BounceMailReader.NameFilter nameFilter = new BounceMailReader.NameFilter();
            nameFilter.FirstName = firstName;
            nameFilter.LastName = lastName;
            bool matches = false;
            List<bool> results = new List<bool>();
            // Two-stage filter: the DelegateCache predicate first narrows the records, ToList
            // materialises that subset, and the name predicate then runs over it, so the flag is
            // true if any record passes both.
            bool firstMatch = records.Where<AllRecordAccord>(new Func<AllRecordAccord, bool>(BounceMailReader.DelegateCache.Instance.IsFirstSenderObject)).ToList<AllRecordAccord>().Where<AllRecordAccord>(new Func<AllRecordAccord, bool>(nameFilter.MatchesFirstName)).Any<AllRecordAccord>();
            bool lastMatch = records.Where<AllRecordAccord>(new Func<AllRecordAccord, bool>(BounceMailReader.DelegateCache.Instance.IsLastSenderObject)).ToList<AllRecordAccord>().Where<AllRecordAccord>(new Func<AllRecordAccord, bool>(nameFilter.MatchesLastName)).Any<AllRecordAccord>();
            results.Add(firstMatch);
            results.Add(lastMatch);
            // results always holds exactly two flags. A howMany of 0 combines them with All, so
            // both name checks must pass through ReturnFlag; any other value combines them with
            // Any through ReturnFlagAlt.
            if (ConversationSettings.howMany == 0)
            {
                matches = results.All<bool>(new Func<bool, bool>(BounceMailReader.DelegateCache.Instance.ReturnFlag));
            }
            else
            {
                matches = results.Any<bool>(new Func<bool, bool>(BounceMailReader.DelegateCache.Instance.ReturnFlagAlt));
            }
            return matches;
        }
        /// <summary>
        /// Counts duration entries that reach a threshold written as "number unit", for example "2
        /// days". Each entry adds at most one to the count, and timestamps is indexed by the
        /// running count, so it needs at least as many items as there are hits.
        /// </summary>
        private int CountMatchingTimestamps(List<string> durations, string threshold, List<System.DateTime> timestamps, string comparison)
        {
            int count = 0;
            // Collects formatted timestamps of hits, starting from a ';' separator; only count is
            // returned.
            string matched = ";";
            try
            {
                foreach (string entry in durations)
                {
                    string[] parts = entry.Split(new char[] { ',' });
                    // The threshold's unit is the text after its first space; a threshold without
                    // a space throws here, and the catch below returns 0.
                    string thresholdUnit = threshold.Split(new char[] { ' ' })[1].Trim();
                    // Remembering the count at the start of the entry lets the inner loop stop
                    // after the first part that scores, so one entry is never counted twice.
                    int entryStart = count;
                    foreach (string part in parts)
                    {
                        if (count != entryStart)
                        {
                            break;
                        }
                        // The unit is the second space-separated token of the part. A part with no
                        // space throws and ends the whole scan, which returns the count reached so
                        // far.
                        string unit = part.Split(new char[] { ' ' })[1];
                        if (unit != null)
                        {
                            switch (unit)
                            {
                                // A unit larger than the threshold unit counts at once, whatever
                                // the numbers. A matching unit counts only when its number is at
                                // least the threshold's. A smaller unit never counts. With
                                // threshold "2 days", "1 week" counts, "3 days" counts, "1 day"
                                // does not, and "40 hrs" does not.
                                case "weeks":
                                case "week":
                                    if (thresholdUnit == "mins" || thresholdUnit == "hrs" || thresholdUnit == "days")
                                    {
                                        matched = matched + timestamps[count].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                        count++;
                                        continue;
                                    }
                                    if (!(thresholdUnit == "weeks") || Convert.ToInt32(part.Split(new char[] { ' ' })[0]) < Convert.ToInt32(threshold.Split(new char[] { ' ' })[0]))
                                    {
                                        continue;
                                    }
                                    matched = matched + timestamps[count].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    count++;
                                    continue;
                                case "days":
                                case "day":
                                    if (thresholdUnit == "mins" || thresholdUnit == "hrs")
                                    {
                                        matched = matched + timestamps[count].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                        count++;
                                        continue;
                                    }
                                    if (!(thresholdUnit == "days") || Convert.ToInt32(part.Split(new char[] { ' ' })[0]) < Convert.ToInt32(threshold.Split(new char[] { ' ' })[0]))
                                    {
                                        continue;
                                    }
                                    matched = matched + timestamps[count].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    count++;
                                    continue;
                                case "hrs":
                                case "hr":
                                    if (thresholdUnit == "mins")
                                    {
                                        matched = matched + timestamps[count].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                        count++;
                                        continue;
                                    }
                                    if (!(thresholdUnit == "hrs") || Convert.ToInt32(part.Split(new char[] { ' ' })[0]) < Convert.ToInt32(threshold.Split(new char[] { ' ' })[0]))
                                    {
                                        continue;
                                    }
                                    matched = matched + timestamps[count].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                    count++;
                                    continue;
                                // Minutes is the smallest unit, so it breaks out of the switch to
                                // the single check below. That check counts the part only against
                                // a minutes threshold with a number at least as large.
                                case "mins":
                                case "min":
                                    break;
                                // Unknown units are skipped without ending the entry.
                                default:
                                    continue;
                            }
                            if (thresholdUnit == "mins" && Convert.ToInt32(part.Split(new char[] { ' ' })[0]) >= Convert.ToInt32(threshold.Split(new char[] { ' ' })[0]))
                            {
                                matched = matched + timestamps[count].ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                count++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or index error stops all remaining entries; the partial count is still
                // returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "GetDBConnection", ex.Message);
            }
            return count;
        }
        /// <summary>
        /// Picks the entry whose arrival-to-reply gap is largest ("Max") or smallest ("Min"). It
        /// returns the entry text itself, or an empty string when nothing parses.
        /// </summary>
        private string SelectExtremeArrivalInterval(List<string> entries, string mode)
        {
            string result = string.Empty;
            try
            {
                double? best;
                best = null;
                foreach (string entry in entries)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(entry) || entry != "Null")
                        {
                            // An entry shaped like "(Arrived: A Replied: B)" is trimmed of
                            // parentheses and spaces, then split on "Replied:". The first half
                            // still holds "Arrived:", which the next line removes.
                            string[] parts = entry.Trim(new char[] { '(', ')', ' ' }).Split(new string[] { "Replied:" }, StringSplitOptions.None);
                            string arrived = parts[0].Split(new string[] { "Arrived:" }, StringSplitOptions.None)[1].Trim();
                            // The gap is reply time minus arrival time in minutes; an arrival at
                            // 10:00 and a reply at 11:30 give 90. A reply before the arrival gives
                            // a negative value.
                            double minutes = (Convert.ToDateTime(parts[1].Trim()) - Convert.ToDateTime(arrived)).TotalMinutes;
                            // The first parsable entry seeds the best value, so a single entry is
                            // returned whatever the mode.
                            if (!best.HasValue)
                            {
                                best = new double?(minutes);
                                result = entry;
                            }
                            else
                            {
                                double? current;
                                // Replacement needs a strictly greater or smaller gap, so among
                                // ties the earliest entry wins. A mode other than "Max" or "Min"
                                // keeps the first parsable entry.
                                if (mode == "Max")
                                {
                                    double candidate = minutes;
                                    current = best;
                                    if (((candidate > current.GetValueOrDefault()) & (current != null)))
                                    {
                                        best = new double?(minutes);
                                        result = entry;
                                    }
                                }
                                else if (mode == "Min")
                                {
                                    double candidate = minutes;
                                    current = best;
                                    if (((candidate < current.GetValueOrDefault()) & (current != null)))
                                    {
                                        best = new double?(minutes);
                                        result = entry;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "GetDateTimeComparison", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Picks the entry with the longest ("Max") or shortest ("Min") duration from
        /// comma-separated text such as "2 days" or "30 hrs". It returns the entry text, or an
        /// empty string when the list has no usable entry.
        /// </summary>
        private string SelectExtremeTimeSpan(List<string> entries, string mode)
        {
            string result = string.Empty;
            try
            {
                TimeSpan? best;
                best = null;
                foreach (string entry in entries)
                {
                    // Empty entries and the text "null" in any letter case are skipped rather than
                    // treated as zero.
                    if (!string.IsNullOrEmpty(entry) && entry.ToLower() != "null")
                    {
                        string[] parts = entry.Split(new char[] { ',' });
                        int days = 0;
                        int hours = 0;
                        int minutes = 0;
                        foreach (string part in parts)
                        {
                            string unit = part.Split(new char[] { ' ' })[1];
                            if (unit != null)
                            {
                                switch (unit)
                                {
                                    case "weeks":
                                    case "week":
                                        // Each week is turned into 7 days. Day parts are added to
                                        // the day total, while hour and minute parts set their
                                        // fields.
                                        days = Convert.ToInt32(part.Split(new char[] { ' ' })[0].Trim()) * 7;
                                        continue;
                                    case "days":
                                    case "day":
                                        days += Convert.ToInt32(part.Split(new char[] { ' ' })[0].Trim());
                                        continue;
                                    case "hrs":
                                    case "hr":
                                        hours = Convert.ToInt32(part.Split(new char[] { ' ' })[0].Trim());
                                        continue;
                                    case "mins":
                                    case "min":
                                        minutes = Convert.ToInt32(part.Split(new char[] { ' ' })[0].Trim());
                                        continue;
                                    default:
                                        continue;
                                }
                            }
                        }
                        if (!best.HasValue)
                        {
                            // The TimeSpan constructor carries overflow upward, so 30 hours
                            // becomes 1 day 6 hours. Comparing ticks then ranks "30 hrs" above "1
                            // day".
                            best = new TimeSpan?(new TimeSpan(days, hours, minutes, 0));
                            result = entry;
                        }
                        else
                        {
                            TimeSpan span = new TimeSpan(days, hours, minutes, 0);
                            // Only a strictly longer or shorter span replaces the best, so ties
                            // keep the earlier entry; an unknown mode keeps the first usable one.
                            if (mode == "Max")
                            {
                                if (span.Ticks > best.Value.Ticks)
                                {
                                    best = new TimeSpan?(new TimeSpan(days, hours, minutes, 0));
                                    result = entry;
                                }
                            }
                            else if (mode == "Min" && span.Ticks < best.Value.Ticks)
                            {
                                best = new TimeSpan?(new TimeSpan(days, hours, minutes, 0));
                                result = entry;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // There is no per-entry catch here, so one malformed entry ends the scan and the
                // best entry so far is returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "GetTimeSpanComparison", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Returns the earliest timestamp formatted as "dd-MMM-yyyy HH:mm:ss", or an empty string
        /// for an empty list.
        /// </summary>
        private string GetEarliestTimestamp(List<System.DateTime> timestamps, string mode)
        {
            string result = string.Empty;
            // A default DateTime equals DateTime.MinValue, which marks that no timestamp has been
            // taken yet.
            System.DateTime earliest = new System.DateTime();
            try
            {
                foreach (System.DateTime timestamp in timestamps)
                {
                    try
                    {
                        // While nothing has been taken, the date part is still MinValue, so the
                        // first timestamp always seeds the result; later ones replace it only when
                        // strictly earlier.
                        if (earliest.Date == System.DateTime.MinValue)
                        {
                            earliest = timestamp;
                            result = timestamp.ToString("dd-MMM-yyyy HH:mm:ss");
                        }
                        else if (timestamp < earliest)
                        {
                            earliest = timestamp;
                            result = timestamp.ToString("dd-MMM-yyyy HH:mm:ss");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "GetTopDateTime", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Fills table with one row per conversation found under folder's subfolders that matches
        /// filter. It skips conversation ids already in conversationIds, so the caller can share
        /// the list across several folders or calls to avoid duplicate rows.
        /// </summary>
        private void AddSubFolderConversations(ExchangeService service, Folder folder, ref DataTable table, ref List<string> conversationIds, SearchFilter filter, string mailAddress, string displayName, int sessionId, object refreshedOn)
        {
            try
            {
                // This extended property is requested for both folders and items; each row's
                // "Folder Path" is taken from it on the subfolder when the server returns it.
                ExtendedPropertyDefinition folderPathProperty = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
                int offset = 0;
                ItemView itemView = new ItemView(1000, offset);
                PropertySet itemProperties = new PropertySet(BasePropertySet.FirstClassProperties);
                itemProperties.Add(folderPathProperty);
                itemView.PropertySet = itemProperties;
                // A deep traversal returns every nested folder below folder in one flat sequence,
                // up to the view's page size of 1000.
                FolderView folderView = new FolderView(1000);
                folderView.Traversal = FolderTraversal.Deep;
                PropertySet folderProperties = new PropertySet(BasePropertySet.FirstClassProperties);
                folderProperties.Add(folderPathProperty);
                folderView.PropertySet = folderProperties;
                foreach (Folder subFolder in folder.FindFolders(folderView))
                {
                    // Item paging restarts at offset 0 for every subfolder. It then advances by
                    // the number of items returned until the server reports nothing more.
                    itemView.Offset = offset;
                    FindItemsResults<Microsoft.Exchange.WebServices.Data.Item> foundItems;
                    do
                    {
                    foundItems = subFolder.FindItems(filter, itemView);
                    foreach (Microsoft.Exchange.WebServices.Data.Item item in foundItems)
                    {
                        if (!conversationIds.Contains(item.ConversationId.UniqueId))
                        {
                            try
                            {
                                // The id is recorded before the row is built, so if the lookup
                                // below fails, that conversation is still treated as seen and is
                                // not retried in later folders.
                                conversationIds.Add(item.ConversationId.UniqueId);
                                DataRow row = table.NewRow();
                                row["ConID"] = item.ConversationId.UniqueId;
                                row["Display Name"] = displayName;
                                row["Mail Address"] = mailAddress;
                                row["Folder Name"] = subFolder.DisplayName;
                                object folderPath;
                                if (subFolder.TryGetProperty(folderPathProperty, out folderPath))
                                {
                                    row["Folder Path"] = folderPath;
                                }
                                else
                                {
                                    row["Folder Path"] = "";
                                }
                                ConversationId conversationId = (ConversationId)item.ConversationId.UniqueId;
                                // The properties are fetched for every item of the conversation,
                                // which is needed to read received time, subject and id from the
                                // nodes chosen below.
                                PropertySet conversationProperties = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[]
                                {
                    ItemSchema.TextBody,
                    ItemSchema.DateTimeReceived,
                    ItemSchema.DateTimeReceived,
                    EmailMessageSchema.From,
                    ItemSchema.InReplyTo,
                    EmailMessageSchema.Sender,
                    ItemSchema.IsFromMe
                                });
                                Collection<FolderId> foldersToIgnore = new Collection<FolderId>
                                {
                                     WellKnownFolderName.Contacts,
                    WellKnownFolderName.Calendar
                                };
                                // Contacts and Calendar are excluded from the conversation. With
                                // descending tree order, the first node holds the newest message
                                // and the last node the oldest.
                                ConversationResponse response = service.GetConversationItems(conversationId, conversationProperties, null, foldersToIgnore, new ConversationSortOrder?(ConversationSortOrder.TreeOrderDescending));
                                // If the first item of a node is not an EmailMessage, the cast
                                // yields null. The next access then throws, and the catch below
                                // drops this row only.
                                EmailMessage newest = response.ConversationNodes.First<ConversationNode>().Items.FirstOrDefault<Microsoft.Exchange.WebServices.Data.Item>() as EmailMessage;
                                row["ItemID"] = newest.Id.UniqueId;
                                row["Recent Activity Date"] = newest.DateTimeReceived;
                                EmailMessage oldest = response.ConversationNodes.Last<ConversationNode>().Items.FirstOrDefault<Microsoft.Exchange.WebServices.Data.Item>() as EmailMessage;
                                // The subject comes from the oldest message, with single quotes
                                // doubled so the text can sit inside a SQL string literal.
                                row["Subject"] = oldest.Subject.Replace("'", "''");
                                row["SessionID"] = sessionId;
                                row["Refreshed On"] = refreshedOn;
                                table.Rows.Add(row);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "SubFolderEnumeration - II", ex.Message);
                            }
                        }
                    }
                    // Advancing by the count actually returned keeps paging correct when a page
                    // comes back shorter than 1000.
                    itemView.Offset += foundItems.Items.Count;
                    } while (foundItems.MoreAvailable);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "SubFolderEnumeration - III", ex.Message);
            }
        }
        /// <summary>
        /// Loads rows for one session from GetDistributionInbound_tbl, optionally narrowed by an
        /// extra SQL condition. When any rows come back, it sends them, sorted by display name, to
        /// the configured exports.
        /// </summary>
        public void FillDistributionInbound(object DBDate, string strQuery, int sessionID, ExchgTaskRunner.XmlDetails xmlData)
        {
            DataTable table = new DataTable();
            string tableName = "GetDistributionInbound_tbl";
            short dbType = 0;
            // GetDatabaseSettings returns the connection object and sets dbType, which decides the
            // cast below: 0 is OLE DB, 1 is SQL Server, 2 is SQLite.
            object dBConnection = GetDatabaseSettings(ref dbType);
            if (string.IsNullOrEmpty(strQuery))
            {
                strQuery = string.Concat(new object[]
                {
                    "select * from ",
                    tableName,
                    " where [SessionID] = ",
                    sessionID
                });
            }
            else
            {
                // A caller's condition is joined with " and " as raw SQL text. It must be a
                // complete boolean expression over the table's columns, for example "[Folder Name]
                // = 'Inbox'".
                strQuery = string.Concat(new object[]
                {
                    "select * from ",
                    tableName,
                    " where [SessionID] = ",
                    sessionID,
                    " and ",
                    strQuery
                });
            }
            // Pauses for one second before querying.
            Thread.Sleep(1000);
            if (dbType == 0)
            {
                // The data adapter opens a closed connection for the fill and closes it again, and
                // it leaves an already open one open.
                OleDbConnection oleDbConnection = (OleDbConnection)dBConnection;
                using (OleDbCommand oleDbCommand = new OleDbCommand(strQuery, oleDbConnection))
                {
                    using (OleDbDataAdapter oleDbAdapter = new OleDbDataAdapter(oleDbCommand))
                    {
                        oleDbAdapter.Fill(table);
                    }
                }
            }
            else if (dbType == 1)
            {
                SqlConnection sqlConnection = (SqlConnection)dBConnection;
                using (SqlCommand sqlCommand = new SqlCommand(strQuery, sqlConnection))
                {
                    using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand))
                    {
                        sqlAdapter.Fill(table);
                    }
                }
            }
            else if (dbType == 2)
            {
                System.Data.SQLite.SQLiteConnection sqliteConnection = (System.Data.SQLite.SQLiteConnection)dBConnection;
                using (System.Data.SQLite.SQLiteCommand sqliteCommand = new System.Data.SQLite.SQLiteCommand(strQuery, sqliteConnection))
                {
                    using (System.Data.SQLite.SQLiteDataAdapter sqliteAdapter = new System.Data.SQLite.SQLiteDataAdapter(sqliteCommand))
                    {
                        sqliteAdapter.Fill(table);
                    }
                }
            }
            // An empty result skips the export entirely.
            if (table.Rows.Count != 0)
            {
                table.DefaultView.Sort = "Display Name asc";
                // ToTable copies the rows in the view's sort order, so the exports receive them
                // ordered by "Display Name" instead of in database order.
                DispatchExports(xmlData, xmlData.ReportHeader, table.DefaultView.ToTable());
            }
        }
    }
}
